/*
 * Provides the chat page that sends chats and buzzes through VelsanixOutService and shows incoming
 * ones in the chat box. A static dictionary keeps one page per buddy name. GetPage creates a page
 * on the first request and returns that same page afterwards, and IsChattedWith checks for an
 * entry. ClosePage removes the entry, so the next GetPage for that name builds a new page.
 */
namespace VelsaNix.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using VelsaNix.Data;
	using VelsaNix.Services;
	using VelsaNix.Utilities;

	public class VelsanixChatPage : ChatPage
	{
		private static readonly Dictionary<String, VelsanixChatPage> m_ChatPages = new Dictionary<String, VelsanixChatPage>();

		private bool m_bNewBuddy;
		private IContainer components;

		public bool NewBuddy
		{
			get { return m_bNewBuddy; }
			// Setting this also enables or disables the Add Contact menu item to match.
			set { mnuMenuAddContact.Enabled = m_bNewBuddy = value; }
		}

		public static Boolean IsChattedWith( String sBuddyNick )
        {
            return m_ChatPages.ContainsKey( sBuddyNick );
        }

		public static VelsanixChatPage GetPage( String sBuddyName )
		{
            if ( !m_ChatPages.ContainsKey( sBuddyName ) )
            {
                m_ChatPages.Add( sBuddyName, new VelsanixChatPage( sBuddyName ) );
            }

            return m_ChatPages[ sBuddyName ];
        }

        protected VelsanixChatPage( String sBuddyName ) : base( sBuddyName )
		{
		}
		
		public override void NotifyStatus(System.Boolean isOnline)
		{
			string notify;

			if(isOnline)
			{
				notify = string.Format( VelsanixUtil.GetResString("VelsanixChatPage_sNotifyOnline", this.Culture), this.BuddyName );
			}
			else
			{
				notify = string.Format( VelsanixUtil.GetResString("VelsanixChatPage_sNotifyOffline", this.Culture), this.BuddyName );
			}

			AddSysMessage(notify);
		}

		/// <summary>
		/// An empty box sends nothing. After sending, the text is echoed into the history as the
		/// host user, with flag 1 where incoming chat uses 0. The box is then cleared and
		/// refocused.
		/// </summary>
		protected override void SendMessage()
		{
            String sMessage = txtChat.Text;
			if(sMessage != string.Empty)
			{
				VelsanixOutService.Chat(VelsanixUtil.HostUser, BuddyName, sMessage, 1);
                chatBox.AddChatContent( VelsanixUtil.HostUser, sMessage, 1 );
                txtChat.Text = string.Empty;
				txtChat.Focus();
			}
		}

		protected override void Buzz()
		{
			VelsanixOutService.Buzz(VelsanixUtil.HostUser, BuddyName, 1);
			chatBox.AddBUZZ();
			VelsanixUtil.Vibrate(1000);
		}

		/// <summary>
		/// The dictionary entry is removed first, then the tab is detached if its parent is a
		/// TabControl, and finally the input panel and the page are disposed.
		/// </summary>
		public override void ClosePage()
		{
			m_ChatPages.Remove(BuddyName);

            if( this.Parent is TabControl)
            {
                TabControl parTabControl = (TabControl)this.Parent;
                int i = parTabControl.TabPages.IndexOf(this);

                parTabControl.TabPages.RemoveAt(i);
            }

			inpPanel.Dispose();
			base.Dispose();
		}

		protected override void AddFriend()
		{
			// If the buddy is already in the list, the user is told and NewBuddy is set false,
			// which also disables Add Contact. Otherwise the shared add-friend form is filled with
			// this name and the group names, then shown.
			if(VelsanixBuddyPage.GetInstance().FindBuddy(this.BuddyName))
			{
				MessageBox.Show( VelsanixUtil.GetResString("VelsanixChatPage_sAddBuddyFail", this.Culture) );
				this.NewBuddy = false;
				return;
			}

			frmVelsanixAddFriend frmAddFriend = frmVelsanixAddFriend.GetInstance();
			frmAddFriend.IsResponse = false;
			frmAddFriend.SetContactName(BuddyName);
			frmAddFriend.SetGroupList(VelsanixBuddyPage.GetInstance().GetGroupNames());
			frmAddFriend.IsMoving = false;
			frmAddFriend.BonusService = false;
			frmAddFriend.Show();
		}

		public void OnMsgComing(BuddyMessage mess)
		{
			// A non-empty Time marks a message stored while offline, which is shown with its
			// timestamp. Any other message is shown as live chat.
			if (mess.Time != string.Empty)
			{
				chatBox.AddOfflineMess(mess.Nick, mess.Time, mess.Message);
			}
			else
			{
				chatBox.AddChatContent(mess.Nick, mess.Message, 0);
			}
		}

		/// <summary>
		/// Shows the buzz and makes the same Vibrate(1000) call as sending one, but makes no
		/// network call.
		/// </summary>
		public void OnVelsanixBuzz()
		{
			chatBox.AddBUZZ();
			VelsanixUtil.Vibrate(1000);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(VelsanixChatPage));
			this.Name = "VelsanixChatPage";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}
	}
}
