namespace VelsaNix.Handlers
{
    /// <summary>
    /// Message numbers that the handlers name. The Yahoo types are the ones YahooHandler decodes.
    /// The add-friend numbers are those of ClientConstant and MsgCommandTypes
    /// (ADD_FRIEND_NEW 1009, RESPONSE_ADD_FRIEND_NEW 1010, CHANGE_AVATAR 1023, FRIENDLIST 1026,
    /// AddFriendHandler 1001). The server stand-in uses the same numbers.
    /// </summary>
    public sealed class Commands
    {
        #region Velsanix
        /// <summary>CommandType of the add-friend traffic (MsgCommandTypes.AddFriendHandler).</summary>
        public const int CM_VELSANIX = 1001;
        #endregion

        #region Yahoo (CommandType 2)
        public const int YAHOO_LOGIN_OK = -5;
        public const int YAHOO_MESSAGE_COMING = 3;
        public const int YAHOO_SINGLE_BUDDY_UPDATE_STATUS = 5;
        public const int YAHOO_FULLBUDDYLIST_COMING = 6;
        public const int YAHOO_BUZZ_COMING = 27;
        public const int YAHOO_OFFLINE_MESSAGE_RECEIVED = 32;
        public const int YAHOO_LOGIN_FAIL = 34;
        public const int YAHOO_NOTIFY_ONLINE_BUDDIES = 55;
        public const int YAHOO_CHECKSUM = 56;
        public const int YAHOO_SOMEONE_WANT_TO_ADD_ME = 77;
        /// <summary>A number of its own, apart from every other Yahoo type.</summary>
        public const int YAHOO_UPDATE_BUDDYLIST = 58;
        #endregion
    }

    /// <summary>
    /// Add-friend message types (see Commands).
    /// </summary>
    public enum VelsanixCommands
    {
        SM_VELSANIX_BUDDY_REQUEST_CONFIRM = 1009,
        SM_ADD_FRIEND_RESPONSE = 1010,
    }

    /// <summary>
    /// Add-friend CommandType and message types (see Commands).
    /// </summary>
    public enum MessageType
    {
        ADD_FRIEND = 1001,
        REQ_ADD_ME = 1009,
        ONLINE_CHANGE = 1023,
        R_BUDDY_LIST = 1026,
    }

    /// <summary>
    /// Answer to an add-friend request (see Commands).
    /// </summary>
    public enum PublicMessageType
    {
        R_ADD_FRIEND = 1010,
    }

    /// <summary>
    /// Which list a status update belongs to.
    /// </summary>
    public enum STATUS_PHASE
    {
        CONTINUED = 1,
    }

    /// <summary>
    /// Login type of VelsanixOutService.Login: 1 is the Velsanix network.
    /// </summary>
    public enum ConnectionType
    {
        CONNECTION_TYPE_VELSANIX = 1,
    }

    /// <summary>
    /// Slot of a network in the buddy-list cache (VelsanixUtil.ReadFriendList and the checksum).
    /// </summary>
    public sealed class IMNetwork
    {
        public const int Yahoo = 1;
    }
}
