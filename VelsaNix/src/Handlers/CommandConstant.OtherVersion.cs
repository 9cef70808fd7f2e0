/*
 * Integer command codes that are compared against a message's CommandType to route it;
 * ConferenceHandler accepts only CHAT_CONFERENCE_COMMAND.
 */
namespace VelsaNix.Handlers
{
	public sealed class CommandConstant
	{
		public const int SMSSMS_COMMAND = 1;
		public const int CHAT_CHAT_COMMAND = 2;
		public const int MAIL_MAIL_COMMAND = 3;

		public const int CHAT_CONFERENCE_COMMAND = 1000;

		public const int SEARCH_SEARCH_NICK_COMMAND = 5;
		/// <summary>
		/// Shares the value 18 with YAHOO_YAHOO_VISKY_COMMAND2, so a message carrying 18 matches
		/// both names.
		/// </summary>
		public const int YAHOO_YAHOO_JAVA_COMMAND = 18;
		public const int YAHOO_YAHOO_VISKY_COMMAND = 7;

		public const int DATING_DATING_COMMAND = 8;

		public const int SMS_FREESMS_COMMAND = 9;

		public const int UPDATE_UPDATE_COMMAND = 10;

		public const int COMMANDS_YAHOO_VISKY_COMMAND2 = 12;
		public const int COMMANDS_CHAT_COMMANDV2 = 13;
        public const int COMMANDS_BOT_COMMAND = 14;
		public const int YAHOO_YAHOO_VISKY_COMMAND2 = 18;
		public const int YAHOO_YAHOO_VISKY_COMMAND3 = 20;
		public const int CHAT_CHAT_COMMAND4 = 21;
	}
}
