using System;

namespace VelsaNix.Handlers
{
//-	CommandType	0x01	byte	0x01=-01:smssms;= 0x02=-02:chat;0x03= 03:mail;0x05=-05:search_nick
//-	Type	byte	Phu thuoc vao each com
//-	Length	int	Chieu dai cua request ke tu byte thu 8 (data[7]) * sizeof(byte)
//-	Command	string	Tương ứng với CommandType và Type
//-	Data	byte[]	Phu thuoc request

    public sealed class CommandConstant
    {
        /// <summary>
        /// This is the only CommandType that ChatHandler.ProcessMessage accepts.
        /// </summary>
        public const int SMSSMS_COMMAND = 1;//-01:smssms; 
        public const int CHAT_CHAT_COMMAND = 2;//-02:chat; 
        public const int MAIL_MAIL_COMMAND = 3;//-03:mail; 
        public const int CHAT_CONFERENCE_COMMAND = 1000;//-02:chat;
        public const int SEARCH_SEARCH_NICK_COMMAND = 5;//-05:search_nick 
        /// <summary>
        /// YAHOO_YAHOO_JAVA_COMMAND and YAHOO_YAHOO_FENROZO_COMMAND2 both equal 18. One switch
        /// cannot use both as case labels, and the two cannot be told apart at run time.
        /// </summary>
        public const int YAHOO_YAHOO_JAVA_COMMAND = 18;//-18:Yahoo:Yahoo_Java; 
        public const int YAHOO_YAHOO_FENROZO_COMMAND = 7;//-07:Yahoo:Yahoo_fenrozo 
        public const int DATING_DATING_COMMAND = 8;//-08:Dating:Dating 
        public const int SMS_FREESMS_COMMAND = 9;// -09:Sms:FreeSMS 
        public const int UPDATE_UPDATE_COMMAND = 10;// -10:Update:update 
        public const int COMMANDS_YAHOO_FENROZO_COMMAND2 = 12;// -12:Commands:Yahoo_fenrozo:command2 
        public const int COMMANDS_CHAT_COMMANDV2 = 13;//-13:Commands:chatcommand_v2 
        public const int COMMANDS_BOT_COMMAND = 14;//-14:Commands:bot_command 
        public const int YAHOO_YAHOO_FENROZO_COMMAND2 = 18;// -18:Yahoo:YAHOO_fenrozo:command2 
        public const int YAHOO_YAHOO_FENROZO_COMMAND3 = 20;// -20:Yahoo:YAHOO_fenrozo:command3 
        public const int CHAT_CHAT_COMMAND4 = 21;// -21:ChatCommand_v3:chatcommand_v3 

        
    }
}
