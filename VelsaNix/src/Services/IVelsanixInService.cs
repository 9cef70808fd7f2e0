/*
 * Declares the callbacks through which incoming server events reach a consumer. The events cover
 * the server address, buddy lists and status changes, login and registration outcomes, direct,
 * offline and conference messages, search results, Yahoo-side events, caro game moves and results,
 * ads, service lists and avatar images. Every member returns void, so an implementation reacts to
 * each event and sends nothing back through the call. A class that implements this interface must
 * supply every member, including ones it ignores, and buddy data arrives as types from
 * VelsaNix.Data.
 */
using System;
using VelsaNix.Networking;
using System.Collections.Generic;
namespace VelsaNix.Services
{
    /// <summary>
    /// Interface that separate VelsanixService from InService
    /// </summary>
    public interface IVelsanixInService
    {
        /// <summary>
        /// The server address arrives as text, and the port comes separately as an integer.
        /// </summary>
        void OnServerIPComing(string sIP, int iPort);
        void OnFullVelsanixListComing(Data.BuddyList buddyList);
        void OnYahooFullBuddylist(Data.BuddyList buddyList);
        void OnDatingSuccess(Data.BuddyList buddyList);
        void OnDatingJoin(Data.Buddy buddy);
        void OnDatingLeft(string nick);
        void OnLoginFail();
        void OnMessageComing(string fromNick, string message);
        void OnYahooMessageComing(string fromNick, string message);
        void OnOfflineMessageComing(string fromNick, string message, string time);
        void OnRegisterSuccess();
        void OnRegisterFail();
        void OnConnectionFail();
        void OnUpdateBuddyStatusString(string nick, string newStatusString, int type);
        void OnDisconnectError();
        void OnSystemMessageComing(string message);

        /// <summary>
        /// An ad carries both text and an image byte array, plus two long timing values whose units
        /// this signature does not define.
        /// </summary>
        void OnAdsComing(int type,string ads, byte[] imgAds, long delayTime, long appearTime);

        /*Events for add friends, conference*/
        void OnAddFriendSuccess(string nick, int status, string statusString, string fullname);
        /// <summary>
        /// String and string are the same type in C#, so the mixed spellings across these
        /// signatures make no difference to implementers.
        /// </summary>
        void OnAddFriendFail(String sUserName);
        void OnCreateConfSuccess(String conf_ID, String title);
        void OnCreateConfFail();
        void OnInviteToConf(string fromWho, string confID, string title);
        void OnUserListInConf(String sConfID, String[] sUsers);
        void OnNotifyOneAcceptConf(string who, string confID);
        void OnNotifyOneDenyConf(string who, string confID);
        void OnNotifyOneLeftConf(string who, string conf_ID);

        /// <summary>
        /// Unlike OnUserListInConf, which gives only names, this callback delivers full Buddy
        /// objects for a conference together with its title.
        /// </summary>
        void OnNotifyBuddyInfo(string conf_ID, string title, Data.Buddy[] buddies);
        void OnConfMessageComing(string fromNick, string confID, string message);

        /*Event for searching*/
        void OnGetSearchResultCount(int pageCount);
        void OnGetSearchResult(int Page, Data.Buddy[] buddies);
        /// <summary>
        /// Status arrives here as an int, while OnUpdateBuddyStatusString carries the text form;
        /// both callbacks also take a type code.
        /// </summary>
        void OnUpdateBuddyStatus(string username, int status, int type);
        void OnOfflineYahooMessageComing(String fromNick, String mess, String time);
        void OnYahooLoginFail();
        void OnYahooDisconnected();
        void OnYahooBuzz(string fromUser, string toUser);
        void OnFenrozoBuzz(string fromUser, String toUser);
        void OnUpdateClient(string version, string url);
        void OnActiveInformation(string phoneNumber, string smsMessage);
        void OnInfoComing(String fullname, int smsCount);
        void OnLoginSuccess();
        void OnBuddyListChecksumComing(int checksum);
        /// <summary>
        /// Called when the online buddy list arrives from the server.
        /// </summary>
        /// <param name="onlineBuddyList"></param>
        void OnOnlineBuddyListComing(List<Data.OnlineBuddy> onlineBuddyList);
        void OnYahooLoginSuccess();
        void OnYahooChecksum(int checksum);
        void OnYahooOnlineBuddyListComing(List<Data.OnlineBuddy> onlineBuddyList);

        void OnSomeOneAddMe(String username);
        void OnDatingStatusString(String username, String statusStr);
        void OnBlacklist(List<String> blacklist);
        void OnChangeInfo(bool issuccess);
        void OnVServiceList(List<Data.VService> vService);
        void OnVServiceMessage(string state, string msgContent);
        void OnVServiceMessages(string state, List<String> listService);

        void OnSomeOneFromYahooWantToAddMe(String addYahooId);

        void OnGameCaroCreateSuccess(string gameID);
        void OnGameInviteMe(string gameID, string inviter);
        void OnGameJoinAnswer(string gameID, bool result, string who);
        void OnGameCaroTurn(string gameID, string username, int timer);
        void OnGameCaroPlayerInCurrentGame(string gameID, string[] Players);
        /// <summary>
        /// x and y give the board cell of the move, and moveType gives the mark that was placed.
        /// </summary>
        void OnGameCaroMove(string gameID, string whoMove, int x, int y, int moveType);
        void OnGameCaroRequestDraw(string gameID, string WhoWant);
        void OnGameCaroFinish(string gameID, string whoWin);
        /// <summary>
        /// The playing list arrives as four separate arrays rather than as one record per game.
        /// </summary>
        void OnGameCaroPlayingList(string[] gameID, string[] player1, string[] player2, int[] view);
        void OnGameCaroJoinViewSuccess(string gameID);
        void OnGameCaroJoinViewFail();
        void OnGameCaroBoardState(string GameID, Byte[] board);
        void OnGameCaroChat(string username, string gameID, string content);


        void OnCodeComming(Message msg);


        //New Components
        void onImageResource(int id, byte[] data);
        void onChangeAvatarOf(string username, int[] avatar);
    }
}
