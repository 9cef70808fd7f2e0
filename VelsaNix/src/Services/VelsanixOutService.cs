using System;

using VelsaNix.Networking;
using VelsaNix.Utilities;
using System.Diagnostics;

using VelsaNix.Data;
using VelsaNix.Handlers;


namespace VelsaNix.Services
{
    public static class VelsanixOutService
    {
        public static void GetServerIP()
        {
            Message msg = new Message(-1, -1);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void Buzz(string from, string to, int type)
        {
            Message msg;
            if (type == 1)
            {
                msg = new Message(27, 2);
            }
            else
            {
                msg = new Message(27, 20);
            }
            SerializerHelper.WriteString(from, msg.Data);
            SerializerHelper.WriteString(to, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void AddFriend(string username, string groupname, int type)
        {
            Message msg;
            if (type == 1)
            {
                msg = new Message(0x03F1, 0x03EA);
                SerializerHelper.WriteString(username, msg.Data);
                SerializerHelper.WriteString(groupname, msg.Data);
            }
            else
            {
                msg = new Message(77, 20);
                SerializerHelper.WriteString(username, msg.Data);
                SerializerHelper.WriteString(groupname, msg.Data);
            }
          
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        // Tráº£ lá»i yÃªu cáº§u thÃªm báº¡n cá»§a ngÆ°á»i khÃ¡c
        public static void RespondAddFriend(bool bIsAgree, string sToGroup, string sAddingUser)
        {
            Message msg = new Message(0x03F2, 0x03E9);
            SerializerHelper.WriteBoolean(bIsAgree, msg.Data);
            SerializerHelper.WriteString(sAddingUser, msg.Data); 
            SerializerHelper.WriteString(sToGroup, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void Register(string username, string password, string fullName, string inviteName)
        {
            
            Message msg = new Message(52, 13);
            SerializerHelper.WriteString(Base64.toBase64(username), msg.Data);
            SerializerHelper.WriteString(Base64.toBase64(password), msg.Data);
            SerializerHelper.WriteString(fullName, msg.Data);
            SerializerHelper.WriteString(inviteName, msg.Data);

            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SetStatus(BuddyStatus status)
        {
            Message msg = new Message(15, 2);
            SerializerHelper.WriteInt((int)status, msg.Data);           
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SetStatusString(string statusString,int type)
        {
            Message msg;
            if (type==1)
            {
                 msg = new Message(8, 2);
            }
            else
            {
                 msg=new Message(8,20);
            }
            SerializerHelper.WriteString(statusString, msg.Data);         
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void Login(string username, string password, BuddyStatus status,int type,int checksum)
        {                
            Message msg;           
            if (type == 1)
            {
                msg = new Message(0x0403, 13);
            }
            else
            {
                 msg = new Message(61, 20);
            }
            Debug.WriteLine(Base64.toBase64(username));
                SerializerHelper.WriteString(Base64.toBase64(username), msg.Data);
            SerializerHelper.WriteString(Base64.toBase64(password), msg.Data);
            SerializerHelper.WriteInt((int)status, msg.Data);
            SerializerHelper.WriteString("", msg.Data);
            SerializerHelper.WriteInt(checksum, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void Chat(string from, string to, string content, int type)
        {
            Message msg;
            if (type == 1)
            {
                msg = new Message(3, 2);
            }
            else
            {
                msg = new Message(3, 20);
            }
            SerializerHelper.WriteString(from, msg.Data);
            SerializerHelper.WriteString(to, msg.Data);
            SerializerHelper.WriteString(content, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void DeleteGroup(string group)
        {
            Message msg = new Message(13, 2);
            SerializerHelper.WriteString(group, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void DeleteFriend(string group, string friend)
        {
            Message msg = new Message(14, 2);
            SerializerHelper.WriteString(group, msg.Data);
            SerializerHelper.WriteString(friend, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        // Táº¡o cuá»c há»i 
        public static void CreateConf(string title)
        {
            Message msg = new Message(0x03E8, 0x03E8);
            SerializerHelper.WriteString(title, msg.Data);
            SerializerHelper.WriteBoolean(false, msg.Data);
            SerializerHelper.WriteString("", msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        // Má»i ng dÃ¹ng 
        public static void ConfInviteMany(string conf_ID, string[] friends)
        {
            Message msg = new Message(0x03EA, 0x03E8);
            SerializerHelper.WriteString(conf_ID, msg.Data);
            SerializerHelper.WriteInt(friends.Length, msg.Data);
            foreach (string friend in friends)
            {
                SerializerHelper.WriteString(friend, msg.Data);
            }
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        // thoÃ¡t khá»i cuá»c há»i
        public static void LeaveConf(string sConfID)
        {
            Message msg = new Message(0x03F0, 0x03E8);
            SerializerHelper.WriteString(sConfID, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        // tráº£ lá»i cÃ³ Äá»ng Ã½ má»i vÃ o Äá»i thoáº¡i hay khÃ´ng
        public static void JoinConf(string sConfID, bool isAccept, string sPassword, string sInviter)
        {
            Message msg = new Message(0x03EB, 0x03E8);
            SerializerHelper.WriteString(sConfID, msg.Data);
            SerializerHelper.WriteBoolean(isAccept, msg.Data);
            SerializerHelper.WriteString(sPassword, msg.Data);
            SerializerHelper.WriteString(sInviter, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        // chat 
        public static void ConfChat(string sConID, string sContent)
        {
            Message msg = new Message(0x03ED, 0x03E8);
            SerializerHelper.WriteString(sConID, msg.Data);
            SerializerHelper.WriteString(sContent, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }


        public static void Email(string mailTo, string nameTo, string subject, string content, string attachname)
        {
            Message msg = new Message(16, 3);
            SerializerHelper.WriteString(mailTo, msg.Data);
            SerializerHelper.WriteString(nameTo, msg.Data);
            SerializerHelper.WriteString(subject, msg.Data);
            SerializerHelper.WriteString(content, msg.Data);
            SerializerHelper.WriteString(attachname, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void Search(string searchWhat)
        {
            Message msg = new Message(23, 5);
            SerializerHelper.WriteString(searchWhat, msg.Data);          
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SearchNext(long page)
        {
            Message msg = new Message(24, 5);
            SerializerHelper.WriteLong(page, msg.Data);          
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SearchWhere(string where)
        {
            Message msg = new Message(36, 8);
            SerializerHelper.WriteString(where.ToLower(), msg.Data);            
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void UpdateClient(string version)
        {
            Message msg = new Message(37, 10);
            SerializerHelper.WriteString(version, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SendFreeSMS(string toNumber, string content)
        {
            Message msg = new Message(38, 9);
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
            Message msg;
            if (type==1)
            {
                 msg = new Message(43, 2);           
            }
            else
            {
                 msg = new Message(28, 20);
                SerializerHelper.WriteString(userID, msg.Data);
            }
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void ChangeGroup(string userName, string oldgroupName, string newgroupName)
        {
            Message msg = new Message(40, 2);
            SerializerHelper.WriteString(userName, msg.Data);
            SerializerHelper.WriteString(oldgroupName, msg.Data);
            SerializerHelper.WriteString(newgroupName, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void RenameGroup(string oldgroupName, string newgroupName)
        {
            Message msg = new Message(41, 2);
            SerializerHelper.WriteString(oldgroupName, msg.Data);
            SerializerHelper.WriteString(newgroupName, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SendTotalsoftheDataTransferred(int totals)
        {
            Debug.WriteLine("CUOC: " + totals);
            Message msg = new Message(42, 2);
            SerializerHelper.WriteInt(totals, msg.Data);     
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SendPing()
        {
            if(ChatHandler.SessionID!=null)
            {
                Message msg = new Message(50, 2);
                SerializerHelper.WriteString(ChatHandler.SessionID, msg.Data);
                CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
            }
        }
        public static void SendChangeInfo(string newFullname, string oldPassword, string newPassword)
        {
            Message msg = new Message(51, 2);
            SerializerHelper.WriteString(newFullname, msg.Data);
            SerializerHelper.WriteString(oldPassword, msg.Data);
            SerializerHelper.WriteString(newPassword, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void sendBlackUser(string userName, string blackUserName)
        {
            Message msg = new Message(62, 2);
            SerializerHelper.WriteString(userName, msg.Data);
            SerializerHelper.WriteString(blackUserName, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SendRequestBlackList()
        {
            Message msg = new Message(63, 2);            
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SendChangePhoneNumber( string newphone)
        {
            Message msg = new Message(65, 2);
            SerializerHelper.WriteString(newphone, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SendSpamYahoo()
        {
            Message msg = new Message(66, 12);          
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        #region Send ToBot
        #region send ChildService
        public static void SendBotRequestAllService(int language)
        {
            Message msg = new Message(59, 14);
            SerializerHelper.WriteInt(language, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        #endregion
        #region Request Info
        public static void SendBotGetService(int language,int serviceId)
        {
            Message msg = new Message(60, 14);
            SerializerHelper.WriteInt(language, msg.Data);
            SerializerHelper.WriteString("", msg.Data);
            SerializerHelper.WriteString("", msg.Data);
            SerializerHelper.WriteInt(serviceId, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
        public static void SendBotRequestInfo(int serviceId, int language, string statusId, string content)
        {
            Message msg = new Message(60, 14);           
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
            Message msg = new Message(79, 2);
            SerializerHelper.WriteString(groupName, msg.Data);
            SerializerHelper.WriteString(content, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void SendAcceptOrDenyYahoo(string addYahooId, string beAddedYahooId, int status)
        {
            Message msg = new Message(78,20);           
            SerializerHelper.WriteString(addYahooId, msg.Data);
            SerializerHelper.WriteString(beAddedYahooId, msg.Data);
            SerializerHelper.WriteInt(status, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        #region GameCaro

        public static void GameCaroRequestInfo(string sUserName)
        {
            Message msg = new Message(1089, 25);
           
            SerializerHelper.WriteString(sUserName, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Tráº£ lá»i chÆ¡i Cá»
        /// </summary>
        public static void GameAnswerJoin(string gameID, bool agree)
        {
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
            SerializerHelper.WriteString(gameID, msg.Data);
            SerializerHelper.WriteInt(x, msg.Data);
            SerializerHelper.WriteInt(y, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void GameCaroMoveAndWin(string gameID, int x, int y, int dx, int dy, int xpos, int ypos)
        {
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
            Message msg = new Message(1108, 25);
            SerializerHelper.WriteString(id, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        /// <summary>
        /// Click Xem CÆ¡
        /// </summary>
        public static void GameCaroRequestPlayingList()
        {
            Message msg = new Message(1106, 25);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void GameCaroChat(string myNick, string text, string gameID)
        {
            Message msg = new Message(1112, 25);
            SerializerHelper.WriteString(myNick, msg.Data);
            SerializerHelper.WriteString(gameID, msg.Data);
            SerializerHelper.WriteString(text, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg); 
        }
        #endregion


        public static void UpLoadURL(string sURL)
        {
            Message msg = new Message(115, 2);
            SerializerHelper.WriteInt(0, msg.Data);
            SerializerHelper.WriteString(sURL, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void UpLoadCustomPages(byte[] data)
        {
            Message msg = new Message(115, 2);
            SerializerHelper.WriteBytes(data, 0, data.Length, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }

        public static void requestImage(int id)
        {
            Message msg = new Message(119, 2);
            SerializerHelper.WriteInt(id, msg.Data);
            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg);
        }
    }
}
