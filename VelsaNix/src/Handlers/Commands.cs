namespace VelsaNix.Handlers
{
    /// <summary>
    /// Message numbers that the handlers name but no file of the client defines. The Yahoo types are
    /// the literals YahooHandler.2 decodes the same payloads with. The add-friend numbers are not in
    /// the client code: they are chosen here, once, from ClientConstant and MsgCommandTypes
    /// (ADD_FRIEND_NEW 1009, RESPONSE_ADD_FRIEND_NEW 1010, CHANGE_AVATAR 1023, FRIENDLIST 1026,
    /// AddFriendHandler 1001). The server stand-in uses the same numbers.
    /// </summary>
    public sealed class Commands
    {
        #region Velsanix
        /// <summary>CommandType of the add-friend traffic (chosen: MsgCommandTypes.AddFriendHandler).</summary>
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
        /// <summary>Not in the client code; chosen apart from every other Yahoo type.</summary>
        public const int YAHOO_UPDATE_BUDDYLIST = 58;
        #endregion
    }

    /// <summary>
    /// Add-friend message types of AddFriendHandler.cs (chosen, see Commands).
    /// </summary>
    public enum VelsanixCommands
    {
        SM_VELSANIX_BUDDY_REQUEST_CONFIRM = 1009,
        SM_ADD_FRIEND_RESPONSE = 1010,
    }

    /// <summary>
    /// Add-friend CommandType and message types of AddFriendHandler.2.cs (chosen, see Commands).
    /// </summary>
    public enum MessageType
    {
        ADD_FRIEND = 1001,
        REQ_ADD_ME = 1009,
        ONLINE_CHANGE = 1023,
        R_BUDDY_LIST = 1026,
    }

    /// <summary>
    /// Answer to an add-friend request (chosen, see Commands).
    /// </summary>
    public enum PublicMessageType
    {
        R_ADD_FRIEND = 1010,
    }

    /// <summary>
    /// Which list a status update belongs to; ChatHandler.cs passes the literal 1 in its place.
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
    /// Slot of a network in the buddy-list cache (VelsanixUtil.ReadFriendList and the checksum);
    /// YahooLoginPage.cs passes the literal 1.
    /// </summary>
    public sealed class IMNetwork
    {
        public const int Yahoo = 1;
    }
}
