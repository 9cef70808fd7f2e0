using System;

namespace GDIPlusLib.ControlPlus
{
	#region Buddy Row
	/// <summary>
	/// Layout of a buddy row. The files name the same two layouts in several ways: each spelling
	/// is kept and aliases share the value, which is persisted (0 = detail, 1 = compact).
	/// </summary>
	public enum BuddyViewStyle
	{
		Detail = 0,					// two-line row, 40 px
		DetailView = Detail,
		DefaultStyle = Detail,
		VIEW_STYLE_DEFAULT = Detail,
		Card = Detail,

		Compact = 1,				// one-line row, 20 px
		NameAsTitleStyle = Compact,
		List = Compact
	}

	/// <summary>
	/// The action chosen on a buddy or group row. One value per action; the other names used by the
	/// pages for the same action are aliases of it.
	/// </summary>
	public enum BuddyEventType
	{
		BuddyChat = 0,				// chat with the buddy (also a tap on a dating row)
		Chat = BuddyChat,
		Type_BuddyChat = BuddyChat,
		Click = BuddyChat,
		EVENT_TYPE_DOUBLE_CLICK = BuddyChat,

		BuddyAdd = 1,				// add a buddy (to the list, or to the chosen group)
		AddBuddy = BuddyAdd,
		Type_AddBuddy = BuddyAdd,
		Type_InviteGroup = BuddyAdd,
		BooKmark = BuddyAdd,
		EVENT_TYPE_ADD_BUDDY = BuddyAdd,

		BuddyCall = 2,				// call the buddy's phone
		Call = BuddyCall,
		Type_BuddyCall = BuddyCall,

		BuddyMoveToGroup = 3,		// move the buddy to another group
		MoveTo = BuddyMoveToGroup,
		Type_MoveBuddy = BuddyMoveToGroup,

		Delete = 4,					// delete the buddy or the group
		Type_DeleteBuddy = Delete,
		Type_DeleteGroup = Delete,

		InviteConf = 5,				// conference with the buddy or the group
		Conf = InviteConf,
		Type_GroupChat = InviteConf,

		BuddyViewDetail = 6,		// show the buddy's details
		VServicestat = BuddyViewDetail,
		Type_BuddyStatus = BuddyViewDetail,

		BuddyInviteCaro = 7,		// invite the buddy to a caro game
		PlayGameCaro = BuddyInviteCaro,
		Type_BuddyChatGame = BuddyInviteCaro,

		BuddyAvatar = 8,			// the row was selected: ask for the buddy's avatar
		Type_BuddyAvarta = BuddyAvatar,

		RenameGroup = 9,			// rename the group
		Type_RenameGroup = RenameGroup
	}

	public delegate void BuddyEventHandle(object sender, BuddyEventArgs e);
	#endregion

	#region Group Row
	/// <summary>
	/// Whether a group row shows its buddies. Aliases share the value.
	/// </summary>
	public enum GroupStatus
	{
		Expanded = 0,
		Normal = Expanded,
		GROUP_EXPANDED = Expanded,
		STATUS_EXPAND = Expanded,

		Collapsed = 1,
		GROUP_COLLAPSED = Collapsed,
		STATUS_COLLAPSE = Collapsed
	}

	public delegate void GroupStatusChanged(object sender, bool isCollapsed);
	#endregion

	#region Status Header
	/// <summary>
	/// The user's own presence shown by BuddyStatusPlus.
	/// </summary>
	public enum StatusType
	{
		Invisible = 0,
		Online = 1
	}
	#endregion

	#region SmartList
	public enum DrawItemState
	{
		None = 0,
		Selected = 1
	}
	#endregion
}
