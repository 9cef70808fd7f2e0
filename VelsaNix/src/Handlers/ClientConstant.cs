/*
 * Assigns an integer code to each kind of message exchanged with the chat server, so that senders
 * and dispatchers can refer to a kind by name instead of by number. The kinds cover chat,
 * conferences, search, Yahoo bridging, games, ads and session handling. The codes are not
 * contiguous and fall loosely into ranges: small values up to 121, the 1000 to 1026 block for
 * newer conference, friend and avatar messages, 1091 to 1112 for caro games, and one negative
 * value.
 */
namespace VelsaNix.Handlers
{
	/// <summary>
	/// Every member is const, so each value is copied into the code that reads it when that code is
	/// compiled, and changing a number requires rebuilding every caller. No two members share a
	/// value, so all of them can serve as case labels in a single switch.
	/// </summary>
	public static class ClientConstant
	{
		public const int CHAT_SERVER_IP = 1;
		public const int CHAT_LOGIN_BEAN = 2;
		public const int CHAT_CHAT_BEAN = 3;
		public const int CHAT_CHAT_REGISTER_BEAN = 4;
		public const int CHAT_BUDDY_INFO_BEAN = 5;
		public const int CHAT_FRIEND_LIST_BEAN = 6;
		public const int CHAT_ADD_FRIEND_BEAN = 7;
		public const int CHAT_STATUS_STRING_BEAN = 8;
		public const int MODEL_OFFLINE_MESSAGE = 9;
		public const int MODEL_CHAT_USER = 10;
		public const int MODEL_BUDDY_GROUP = 11;
		public const int CHAT_ADD_FRIEN_RESPOND_BEAN = 12;
		public const int CHAT_DELETE_GROUP_BEAN = 13;
		public const int CHAT_DELETE_FRIEND_BEAN = 14;
		public const int CHAT_STATUS_BEAN = 15;
		public const int MAIL_MAIL_BEAN = 16;
		public const int CHAT_CHAT_CONFERENCE_BEAN = 17;
		public const int CHAT_CREATE_CONFERENCE_BEAN = 18;
		public const int CHAT_CONFERENCE_INFOR_BEAN = 19;
		public const int CHAT_CONFERENCE_ONE_INVITE_BEAN = 20;
		public const int CHAT_CONFERENCE_MANY_INVITE_BEAN = 21;
		public const int CHAT_CONFERENCE_INVITE_RESPONSE_BEAN = 22;
		public const int SEARCH_SEARCH_REQUEST_BEAN = 23;
		public const int SEARCH_SEARCH_REQUEST_PAGE_BEAN = 24;
		public const int SEARCH_SEARCH_TOTAL_PAGE_BEAN = 25;
		public const int SEARCH_SEARCH_RESULT_BEAN = 26;
		public const int YAHOO_BUZZ_BEAN = 27;
		public const int YAHOO_LOGOUT_BEAN = 28;
		public const int YAHOO_FRIEND_LIST_YAHOO_BEAN = 29;
		public const int YAHOO_YAHOO_USER_BEAN = 30;
		public const int YAHOO_JAVA_YAHOO_LOGIN_BEAN = 31;
		public const int YAHOO_YAHOO_OFFLINE_BEAN = 32;
		/// <summary>
		/// Codes 33 and 35 are unassigned, so 34 follows 32 directly.
		/// </summary>
		public const int YAHOO_NOTIFY_BEAN = 34;
		public const int DATING_LOCATION_BEAN = 36;
		public const int VERSION_VERSION_BEAN = 37;
		public const int SMS_FREESMS_BEAN = 38;
		public const int BROADCAST_BROADCAST_BEAN = 39;
		public const int GROUP_CHANGED_GROUP_BEAN = 40;
		public const int GROUP_CHANGE_NAME_GROUP_BEAN = 41;
		public const int CHARGES_SIZE_INFOR_BEAN = 42;
		public const int LOG_LOGOUT_SESSION_ID_BEAN = 43;
		public const int LOG_SESSION_ID_BEAN = 44;
		public const int REGISTERSMS_REGISTER_BEAN = 45;
		public const int ADVERTISE_ADVERTISE_BEAN = 46;
		/// <summary>
		/// This is declared among the 40s but its value is 117, which sits between BAD_WORD at 113
		/// and DOWNLOAD_CUSTOMPAGE1 at 121, so declaration order does not follow numeric order.
		/// </summary>
		public const int ADVERTISE_ADVERTISE_LIST_BEAN_V2 = 117;
		/// <summary>
		/// Codes 47 and 48 are skipped, so the sequence resumes at 49.
		/// </summary>
		public const int CHAT_INFOR_BEAN = 49;
		public const int PING_PING_BEAN = 50;
		public const int CHAT_CHANGE_INFO_BEAN = 51;
		public const int CHAT_CHAT_REGISTER_BEAN2 = 52;
		public const int CHAT_LOGIN_BEANV2 = 53;
		public const int CHAT_FRIEND_STATUS_BEAN = 54;
		public const int CHAT_FRIEND_LIST_STATUS_BEAN = 55;
		public const int CHAT_CHECK_SUM_BEAN = 56;
		public const int CHAT_ADD_FRIEND_BELONG_BEAN = 57;
		public const int BOT_REQUEST_ALL_SERVICE_BEAN = 59;
		public const int BOT_REQUEST_INFOR_BEAN = 60;
		public const int CHAT_LOGIN_BEANV3 = 61;
		public const int CHAT_BLACK_LIST_BEAN = 62;
		public const int CHAT_RESPONSE_BLACK_LIST_BEAN = 63;
		public const int CHAT_CHANGE_INFO_SUCCESS_BEAN = 64;
		public const int CHAT_CHANGE_PHONE_NUM_BEAN = 65;
		public const int YAHOO_SPAM_MESSAGE = 66;
		public const int BOT_RESPONSE_INFOR_BEAN = 67;
		public const int BOT_RESPONSE_ALL_SERVICE_BEAN = 68;
		public const int BOT_WELL_COME_BOT_BEAN = 69;
		public const int YAHOO_YAHOO_ADD_FRIEND_BEAN = 77;
		public const int YAHOO_ADD_FRIEND_RESULT_BEAN = 78;
		public const int CHAT_CHAT_GROUP_BEAN = 79;
		public const int CHAT_SHOW_HIDE_INFO_BEAN = 81;
		/// <summary>
		/// Game codes run from 1091 to 1112 with gaps, and their declarations are not sorted; for
		/// example, 1097 appears before 1095 and 1096.
		/// </summary>
		public const int GAME_INVITE_PLAY = 1091;
		public const int GAME_CREATE_SUCCESS = 1093;
		public const int GAME_JOIN_ANSWER = 1094;
		public const int GAME_CARO_SOMEONE_MOVE = 1097;
		public const int GAME_CARO_TURN = 1095;
		public const int GAME_CARO_PLAYERS_IN_CURRENT_GAME = 1096;
		public const int GAME_CARO_SOMEONE_WIN = 1100;
		public const int GAME_CARO_SOMEONE_REQUEST_DRAW = 1104;
		public const int GAME_CARO_PLAYING_LIST = 1107;
		public const int GAME_CARO_JOINVIEW_SUCCESS = 1109;
		public const int GAME_CARO_JOINVIEW_FAIL = 1110;
		public const int GAME_CARO_BOARD_STATE = 1111;
		public const int GAME_CARO_CHAT = 1112;
		public const int BAD_WORD = 113;
		public const int UPLOAD_CUSTOMPAGE = 115;
		public const int DOWNLOAD_CUSTOMPAGE = 116;
		public const int DOWNLOAD_CUSTOMPAGE1 = 121;
		/// <summary>
		/// The 1000 to 1010 block is a separate numbering from the older conference codes 17 to 22
		/// and the friend codes 7 and 12, and both sets are defined side by side.
		/// </summary>
		public const int CREATE_CONFERENCE_NEW = 1000;
		public const int CREATE_CONF_SUCCESS_NEW = 1001;
		public const int CONFERENCE_INVITE_TO_MANY_NEW = 1002;
		public const int JOIN_CONFERENCE_NEW = 1003;
		public const int NOTIFY_CONF_STATUS_NEW = 1004;
		public const int CONF_CHAT_NEW = 1005;
		public const int CONF_INVITE_NEW = 1006;
		public const int USERLIST_IN_CONF_NEW = 1007;
		public const int LEAVE_CONF = 1008;
		public const int ADD_FRIEND_NEW = 1009;
		public const int RESPONSE_ADD_FRIEND_NEW = 1010;
		public const int IMAGE_RESOURCE = 120;
		public const int CHANGE_AVATAR = 1023;
		public const int FRIENDLIST = 1026;
		/// <summary>
		/// This is the only negative code and lies outside every other range, so it cannot collide
		/// with any positive message code.
		/// </summary>
		public const int IP_BEAN = -6;
	}
}
