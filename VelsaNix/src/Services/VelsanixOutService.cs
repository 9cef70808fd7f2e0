/*
 * Builds outgoing protocol messages for the chat client and hands each one to the shared network
 * connection for NetworkInstance.Velsanix. Every method follows the same path: it creates a
 * Message from a bean id and a command id, appends fields to msg.Data through SerializerHelper in
 * a fixed order, and then calls SendMessage. The receiver reads fields by position, so the write
 * order in each method is the message layout; reordering writes or adding one changes what the
 * other side decodes. Nothing is kept between calls, and the only outside state read is
 * ChatHandler.SessionID in SendPing.
 */
using System;

using VelsaNix.Networking;
using VelsaNix.Utilities;
using System.Diagnostics;

using VelsaNix.Data;
using VelsaNix.Handlers;


namespace VelsaNix.Services
{
    /// <summary>
    /// Stateless collection of send helpers: each call makes a fresh Message, fetches the
    /// connection with CNetwork.GetInstance on every call, returns nothing and does not wait for
    /// any reply.
    /// </summary>
    public static class VelsanixOutService
    {
        public static void GetServerIP()
        {
            // Both ids are -1 and no payload is written, so the message is only a header.
            Message msg = new Message(-1, -1);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void Buzz(string from, string to, int type)
        {
            Message msg;
            // Only the command id depends on type: CONNECTION_TYPE_VELSANIX uses
            // CHAT_CHAT_COMMAND, and any other value falls to command 20. The payload below is the
            // same for both.
            if (type == (int)ConnectionType.CONNECTION_TYPE_VELSANIX)
            {
                msg = new Message(ClientConstant.YAHOO_BUZZ_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            }
            else
            {
                msg = new Message(ClientConstant.YAHOO_BUZZ_BEAN, 20);
            }
            // Layout is sender then recipient, both as strings.
            SerializerHelper.WriteString(from, msg.Data);
            SerializerHelper.WriteString(to, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Both branches write the same two strings, username then groupname; only the bean and
        /// command differ (ADD_FRIEND_NEW with 0x03EA versus YAHOO_YAHOO_ADD_FRIEND_BEAN with 20).
        /// </summary>
        public static void AddFriend(string username, string groupname, int type)
        {
            Message msg;
            // Any type other than CONNECTION_TYPE_VELSANIX takes the else branch; there is no
            // check for unknown values.
            if (type == (int)ConnectionType.CONNECTION_TYPE_VELSANIX)
            {
                msg = new Message(ClientConstant.ADD_FRIEND_NEW, 0x03EA);
                SerializerHelper.WriteString(username, msg.Data);
                SerializerHelper.WriteString(groupname, msg.Data);
            }
            else
            {
                msg = new Message(ClientConstant.YAHOO_YAHOO_ADD_FRIEND_BEAN, 20);
                SerializerHelper.WriteString(username, msg.Data);
                SerializerHelper.WriteString(groupname, msg.Data);
            }
          
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        // Tráº£ lá»i yÃªu cáº§u thÃªm báº¡n cá»§a ngÆ°á»i khÃ¡c
        public static void RespondAddFriend(bool bIsAgree, string sToGroup, string sAddingUser)
        {
            // Sent under Commands.CM_VELSANIX only; there is no type parameter, so no other
            // command id is ever used here.
            Message msg = new Message(ClientConstant.RESPONSE_ADD_FRIEND_NEW, Commands.CM_VELSANIX);
            SerializerHelper.WriteBoolean(bIsAgree, msg.Data);
            // The adding user is written before the target group, the reverse of the parameter
            // order, so the layout is bool, sAddingUser, sToGroup.
            SerializerHelper.WriteString(sAddingUser, msg.Data); 
            SerializerHelper.WriteString(sToGroup, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Registration payload: Base64 username, Base64 password, then fullName and inviteName as
        /// plain strings.
        /// </summary>
        public static void Register(string username, string password, string fullName, string inviteName)
        {
            
            Message msg = new Message(ClientConstant.CHAT_CHAT_REGISTER_BEAN2, CommandConstant.COMMANDS_CHAT_COMMANDV2);
            // Only username and password go through Base64.toBase64; the other two fields are sent
            // as given.
            SerializerHelper.WriteString(Base64.toBase64(username), msg.Data);
            SerializerHelper.WriteString(Base64.toBase64(password), msg.Data);
            SerializerHelper.WriteString(fullName, msg.Data);
            SerializerHelper.WriteString(inviteName, msg.Data);

            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SetStatus(BuddyStatus status)
        {
            Message msg = new Message(ClientConstant.CHAT_STATUS_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            // The enum is sent as its numeric value, so renumbering or reordering BuddyStatus
            // members changes what goes on the wire.
            SerializerHelper.WriteInt((int)status, msg.Data);           
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        /// <summary>
        /// Same branch rule as Buzz: CONNECTION_TYPE_VELSANIX picks CHAT_CHAT_COMMAND, everything
        /// else command 20, and the payload is just the status text.
        /// </summary>
        public static void SetStatusString(string statusString,int type)
        {
            Message msg;
            if (type==(int)ConnectionType.CONNECTION_TYPE_VELSANIX)
            {
                 msg = new Message(ClientConstant.CHAT_STATUS_STRING_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            }
            else
            {
                 msg=new Message(ClientConstant.CHAT_STATUS_STRING_BEAN,20);
            }
            SerializerHelper.WriteString(statusString, msg.Data);         
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Both branches share one payload: Base64 username, Base64 password, status as int, an
        /// empty string, then checksum as int.
        /// </summary>
        public static void Login(string username, string password, BuddyStatus status,int type,int checksum)
        {                
            Message msg;           
            if (type == (int)ConnectionType.CONNECTION_TYPE_VELSANIX)
            {
                // The Velsanix branch uses the literal bean 0x0403 with COMMANDS_CHAT_COMMANDV2,
                // while other types use CHAT_LOGIN_BEANV3 with command 20.
                msg = new Message(0x0403, CommandConstant.COMMANDS_CHAT_COMMANDV2);
            }
            else
            {
                 msg = new Message(ClientConstant.CHAT_LOGIN_BEANV3, 20);
            }
            Debug.WriteLine(Base64.toBase64(username));
                SerializerHelper.WriteString(Base64.toBase64(username), msg.Data);
            SerializerHelper.WriteString(Base64.toBase64(password), msg.Data);
            SerializerHelper.WriteInt((int)status, msg.Data);
            // An empty string is written in this slot so that checksum lands in the fifth position
            // the receiver reads.
            SerializerHelper.WriteString("", msg.Data);
            SerializerHelper.WriteInt(checksum, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Payload is from, to, content as three strings; only the command id depends on type, with
        /// the same CONNECTION_TYPE_VELSANIX versus command 20 split as Buzz.
        /// </summary>
        public static void Chat(string from, string to, string content, int type)
        {
            Message msg;
            if (type == (int)ConnectionType.CONNECTION_TYPE_VELSANIX)
            {
                msg = new Message(ClientConstant.CHAT_CHAT_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            }
            else
            {
                msg = new Message(ClientConstant.CHAT_CHAT_BEAN, 20);
            }
            SerializerHelper.WriteString(from, msg.Data);
            SerializerHelper.WriteString(to, msg.Data);
            SerializerHelper.WriteString(content, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void DeleteGroup(string group)
        {
            Message msg = new Message(ClientConstant.CHAT_DELETE_GROUP_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            SerializerHelper.WriteString(group, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void DeleteFriend(string group, string friend)
        {
            Message msg = new Message(ClientConstant.CHAT_DELETE_FRIEND_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            // Group is written before friend, matching the parameter order.
            SerializerHelper.WriteString(group, msg.Data);
            SerializerHelper.WriteString(friend, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        // Táº¡o cuá»c há»i 
        public static void CreateConf(string title)
        {
            // Conference creation writes the title, then a fixed false, then an empty string;
            // callers can set only the title.
            Message msg = new Message(ClientConstant.CREATE_CONFERENCE_NEW, CommandConstant.CHAT_CONFERENCE_COMMAND);
            SerializerHelper.WriteString(title, msg.Data);
            SerializerHelper.WriteBoolean(false, msg.Data);
            SerializerHelper.WriteString("", msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        // Má»i ng dÃ¹ng 
        public static void ConfInviteMany(string conf_ID, string[] friends)
        {
            // Uses a count-prefixed list: the array length as int, then each name. For three
            // friends the payload is conf_ID, 3, name1, name2, name3. An empty array sends a count
            // of 0 and no names; a null array throws at friends.Length before anything is sent.
            Message msg = new Message(ClientConstant.CONFERENCE_INVITE_TO_MANY_NEW, CommandConstant.CHAT_CONFERENCE_COMMAND);
            SerializerHelper.WriteString(conf_ID, msg.Data);
            SerializerHelper.WriteInt(friends.Length, msg.Data);
            // Names are written in array order, and duplicates are sent as they are.
            foreach (string friend in friends)
            {
                SerializerHelper.WriteString(friend, msg.Data);
            }
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        // thoÃ¡t khá»i cuá»c há»i
        public static void LeaveConf(string sConfID)
        {
            // Payload is only the conference id.
            Message msg = new Message(ClientConstant.LEAVE_CONF, CommandConstant.CHAT_CONFERENCE_COMMAND);
            SerializerHelper.WriteString(sConfID, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        // tráº£ lá»i cÃ³ Äá»ng Ã½ má»i vÃ o Äá»i thoáº¡i hay khÃ´ng
        public static void JoinConf(string sConfID, bool isAccept, string sPassword, string sInviter)
        {
            // Layout is conference id, accept flag, password, inviter; the accept flag goes in the
            // same message whether the answer is yes or no.
            Message msg = new Message(ClientConstant.JOIN_CONFERENCE_NEW, CommandConstant.CHAT_CONFERENCE_COMMAND);
            SerializerHelper.WriteString(sConfID, msg.Data);
            SerializerHelper.WriteBoolean(isAccept, msg.Data);
            SerializerHelper.WriteString(sPassword, msg.Data);
            SerializerHelper.WriteString(sInviter, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        // chat 
        public static void ConfChat(string sConID, string sContent)
        {
            // Conference id precedes the message text, the same order as ChatGroup uses for group
            // name and content.
            Message msg = new Message(ClientConstant.CONF_CHAT_NEW, CommandConstant.CHAT_CONFERENCE_COMMAND);
            SerializerHelper.WriteString(sConID, msg.Data);
            SerializerHelper.WriteString(sContent, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }


        /// <summary>
        /// Five strings in parameter order: mailTo, nameTo, subject, content, attachname; only the
        /// attachment name is sent, not any file data.
        /// </summary>
        public static void Email(string mailTo, string nameTo, string subject, string content, string attachname)
        {
            Message msg = new Message(ClientConstant.MAIL_MAIL_BEAN, CommandConstant.MAIL_MAIL_COMMAND);
            SerializerHelper.WriteString(mailTo, msg.Data);
            SerializerHelper.WriteString(nameTo, msg.Data);
            SerializerHelper.WriteString(subject, msg.Data);
            SerializerHelper.WriteString(content, msg.Data);
            SerializerHelper.WriteString(attachname, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void Search(string searchWhat)
        {
            // Starts a search with a single string term; SearchNext asks for further pages under
            // the same command.
            Message msg = new Message(ClientConstant.SEARCH_SEARCH_REQUEST_BEAN, CommandConstant.SEARCH_SEARCH_NICK_COMMAND);
            SerializerHelper.WriteString(searchWhat, msg.Data);          
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SearchNext(long page)
        {
            Message msg = new Message(ClientConstant.SEARCH_SEARCH_REQUEST_PAGE_BEAN, CommandConstant.SEARCH_SEARCH_NICK_COMMAND);
            // The page is written with WriteLong, so the receiver must read a long here, not an
            // int.
            SerializerHelper.WriteLong(page, msg.Data);          
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SearchWhere(string where)
        {
            Message msg = new Message(ClientConstant.DATING_LOCATION_BEAN, CommandConstant.DATING_DATING_COMMAND);
            // The location is lowercased with the current culture before sending; a null argument
            // throws at ToLower and nothing is sent.
            SerializerHelper.WriteString(where.ToLower(), msg.Data);            
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void UpdateClient(string version)
        {
            Message msg = new Message(ClientConstant.VERSION_VERSION_BEAN, CommandConstant.UPDATE_UPDATE_COMMAND);
            // Sends the given version string under UPDATE_UPDATE_COMMAND with no other fields.
            SerializerHelper.WriteString(version, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SendFreeSMS(string toNumber, string content)
        {
            Message msg = new Message(ClientConstant.SMS_FREESMS_BEAN, CommandConstant.SMS_FREESMS_COMMAND);
            // Number first, then message text.
            SerializerHelper.WriteString(toNumber, msg.Data);
            SerializerHelper.WriteString(content, msg.Data);            
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// type co 2 loai : 1 la login tren dien thoai ,2 login tren pc 
        /// neu login tren phone thi gui la 43,neu login tren pc thi gui la 28
        /// </summary>
        public static void Logout(string userID,int type)
        {
            // Unlike the other branching methods, the payload differs here: the
            // CONNECTION_TYPE_VELSANIX branch sends a header with no body, while the other branch
            // writes userID.
            Message msg;
            if (type==(int)ConnectionType.CONNECTION_TYPE_VELSANIX)
            {
                 msg = new Message(ClientConstant.LOG_LOGOUT_SESSION_ID_BEAN, CommandConstant.CHAT_CHAT_COMMAND);           
            }
            else
            {
                 msg = new Message(ClientConstant.YAHOO_LOGOUT_BEAN, 20);
                SerializerHelper.WriteString(userID, msg.Data);
            }
            // A single send call covers both branches, so each branch must finish building msg
            // before this point.
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void ChangeGroup(string userName, string oldgroupName, string newgroupName)
        {
            // Moves a user between groups: user name, old group name, new group name.
            Message msg = new Message(ClientConstant.GROUP_CHANGED_GROUP_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            SerializerHelper.WriteString(userName, msg.Data);
            SerializerHelper.WriteString(oldgroupName, msg.Data);
            SerializerHelper.WriteString(newgroupName, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void RenameGroup(string oldgroupName, string newgroupName)
        {
            Message msg = new Message(ClientConstant.GROUP_CHANGE_NAME_GROUP_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            // Old name is written first, then the new one.
            SerializerHelper.WriteString(oldgroupName, msg.Data);
            SerializerHelper.WriteString(newgroupName, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SendTotalsoftheDataTransferred(int totals)
        {
            // The total is also written to debug output before sending; the payload is that single
            // int.
            Debug.WriteLine("CUOC: " + totals);
            Message msg = new Message(ClientConstant.CHARGES_SIZE_INFOR_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            SerializerHelper.WriteInt(totals, msg.Data);     
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SendPing()
        {
            // When no session id is set the ping is skipped silently; an empty string is not null,
            // so it is still sent.
            if(ChatHandler.SessionID!=null)
            {
                Message msg = new Message(ClientConstant.PING_PING_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
                // The session id read from ChatHandler is the only payload, so a ping depends on
                // that field having been set elsewhere.
                SerializerHelper.WriteString(ChatHandler.SessionID, msg.Data);
                CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
            }
        }
        public static void SendChangeInfo(string newFullname, string oldPassword, string newPassword)
        {
            // Three strings in order: new full name, old password, new password; unlike Login,
            // none are Base64 encoded here.
            Message msg = new Message(ClientConstant.CHAT_CHANGE_INFO_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            SerializerHelper.WriteString(newFullname, msg.Data);
            SerializerHelper.WriteString(oldPassword, msg.Data);
            SerializerHelper.WriteString(newPassword, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void sendBlackUser(string userName, string blackUserName)
        {
            Message msg = new Message(ClientConstant.CHAT_BLACK_LIST_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            // The user's own name is written before the name being added to the list.
            SerializerHelper.WriteString(userName, msg.Data);
            SerializerHelper.WriteString(blackUserName, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SendRequestBlackList()
        {
            // Uses the literal bean 63 with no payload.
            Message msg = new Message(63, CommandConstant.CHAT_CHAT_COMMAND);            
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SendChangePhoneNumber( string newphone)
        {
            Message msg = new Message(ClientConstant.CHAT_CHANGE_PHONE_NUM_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            SerializerHelper.WriteString(newphone, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SendSpamYahoo()
        {
            // Uses command 12, which differs from the 20 used by the other non-Velsanix messages;
            // no payload.
            Message msg = new Message(ClientConstant.YAHOO_SPAM_MESSAGE, 12);          
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        #region Send ToBot
        #region send ChildService
        public static void SendBotRequestAllService(int language)
        {
            // Only the language code is sent.
            Message msg = new Message(ClientConstant.BOT_REQUEST_ALL_SERVICE_BEAN, CommandConstant.COMMANDS_BOT_COMMAND);
            SerializerHelper.WriteInt(language, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        #endregion
        #region Request Info
        public static void SendBotGetService(int language,int serviceId)
        {
            // Shares bean and layout with SendBotRequestInfo: int language, string, string, int
            // serviceId. This call fills both string slots with empty strings.
            Message msg = new Message(ClientConstant.BOT_REQUEST_INFOR_BEAN, CommandConstant.COMMANDS_BOT_COMMAND);
            SerializerHelper.WriteInt(language, msg.Data);
            SerializerHelper.WriteString("", msg.Data);
            SerializerHelper.WriteString("", msg.Data);
            SerializerHelper.WriteInt(serviceId, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SendBotRequestInfo(int serviceId, int language, string statusId, string content)
        {
            Message msg = new Message(ClientConstant.BOT_REQUEST_INFOR_BEAN, CommandConstant.COMMANDS_BOT_COMMAND);           
            // Language is written first and serviceId last, even though serviceId is the first
            // parameter, so the layout matches SendBotGetService.
            SerializerHelper.WriteInt(language, msg.Data);
            SerializerHelper.WriteString(statusId, msg.Data);
            SerializerHelper.WriteString(content, msg.Data);
            SerializerHelper.WriteInt(serviceId, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        #endregion        
        #endregion


        // chatgroup
        public static void SendChatGroup(string groupName, string content)
        {
            // Group name then content, both strings.
            Message msg = new Message(ClientConstant.CHAT_CHAT_GROUP_BEAN, CommandConstant.CHAT_CHAT_COMMAND);
            SerializerHelper.WriteString(groupName, msg.Data);
            SerializerHelper.WriteString(content, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SendAcceptOrDenyYahoo(string addYahooId, string beAddedYahooId, int status)
        {
            // Always sent under command 20 with no type switch; layout is adder id, added id, then
            // status as int.
            Message msg = new Message(ClientConstant.YAHOO_ADD_FRIEND_RESULT_BEAN,20);           
            SerializerHelper.WriteString(addYahooId, msg.Data);
            SerializerHelper.WriteString(beAddedYahooId, msg.Data);
            SerializerHelper.WriteInt(status, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        #region GameCaro

        public static void GameCaroRequestInfo(string sUserName)
        {
            // The game messages all use command 25 with literal bean ids; this one sends only the
            // user name.
            Message msg = new Message(1089, 25);
           
            SerializerHelper.WriteString(sUserName, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Tráº£ lá»i chÆ¡i Cá»
        /// </summary>
        public static void GameAnswerJoin(string gameID, bool agree)
        {
            // Game id then the yes/no answer as a boolean.
            Message msg = new Message(1092, 25);
            SerializerHelper.WriteString(gameID, msg.Data);
            SerializerHelper.WriteBoolean(agree, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Äi quÃ¢n cá»
        /// </summary>
        public static void GameCaroMove(int x, int y, string gameID)
        {
            Message msg = new Message(1098, 25);
            // Game id is written first although it is the last parameter; the coordinates follow
            // as x then y.
            SerializerHelper.WriteString(gameID, msg.Data);
            SerializerHelper.WriteInt(x, msg.Data);
            SerializerHelper.WriteInt(y, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void GameCaroMoveAndWin(string gameID, int x, int y, int dx, int dy, int xpos, int ypos)
        {
            // Written fields are gameID, x, y, dx, dy, in that order.
            Message msg = new Message(1099, 25);
            SerializerHelper.WriteString(gameID, msg.Data);
            SerializerHelper.WriteInt(x, msg.Data);
            SerializerHelper.WriteInt(y, msg.Data);
            SerializerHelper.WriteInt(dx, msg.Data);
            SerializerHelper.WriteInt(dy, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Bá» luáº­t Äi
        /// </summary>
        public static void GameCaroSkip(string gameID)
        {
            // Each of these single-field game messages sends only the game id and differs from the
            // others only in its bean id.
            Message msg = new Message(1101, 25);
            SerializerHelper.WriteString(gameID, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Xin thua cá» 
        /// </summary>
        public static void GameCaroQuit(string gameID)
        {
            Message msg = new Message(1102, 25);
            SerializerHelper.WriteString(gameID, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Xin hoÃ  cá»
        /// </summary>
        public static void GameCaroRequestDraw(string gameID)
        {
            Message msg = new Message(1103, 25);
            SerializerHelper.WriteString(gameID, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }


        /// <summary>
        /// Tráº£ lá»i xin cá»  
        /// </summary>
        public static void GameCaroAcceptDraw(string gameID)
        {
            Message msg = new Message(1105, 25);
            SerializerHelper.WriteString(gameID, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Xin xem cá»
        /// </summary>
        public static void GameCaroRequestViewGame(string id)
        {
            // Sends the given id as the only field under bean 1108.
            Message msg = new Message(1108, 25);
            SerializerHelper.WriteString(id, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Click Xem CÆ¡
        /// </summary>
        public static void GameCaroRequestPlayingList()
        {
            // Header only, no payload.
            Message msg = new Message(1106, 25);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void GameCaroChat(string myNick, string text, string gameID)
        {
            // Uses the named GAME_CARO_CHAT bean instead of a literal; the layout is nick, game
            // id, text, which differs from the parameter order.
            Message msg = new Message(ClientConstant.GAME_CARO_CHAT, 25);
            SerializerHelper.WriteString(myNick, msg.Data);
            SerializerHelper.WriteString(gameID, msg.Data);
            SerializerHelper.WriteString(text, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg); 
        }
        #endregion


        public static void UpLoadURL(string sURL)
        {
            Message msg = new Message(ClientConstant.UPLOAD_CUSTOMPAGE, CommandConstant.CHAT_CHAT_COMMAND);
            // Writes an int 0 ahead of the URL string; UpLoadCustomPages uses the same bean and
            // command but a raw byte payload, so the leading int is what separates the two
            // layouts.
            SerializerHelper.WriteInt(0, msg.Data);
            SerializerHelper.WriteString(sURL, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void UpLoadCustomPages(byte[] data)
        {
            Message msg = new Message(ClientConstant.UPLOAD_CUSTOMPAGE, CommandConstant.CHAT_CHAT_COMMAND);
            // Copies the whole array from offset 0; a null array throws at data.Length before any
            // send.
            SerializerHelper.WriteBytes(data, 0, data.Length, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void requestImage(int id)
        {
            // Uses the literal bean 119 and sends the id as a single int.
            Message msg = new Message(119, CommandConstant.CHAT_CHAT_COMMAND);
            SerializerHelper.WriteInt(id, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
    }
}
