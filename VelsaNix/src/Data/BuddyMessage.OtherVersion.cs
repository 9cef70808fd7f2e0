/*
 * Holds one received chat message: sender nick, text, time, an offline flag and an optional
 * conference ID. The three-argument constructor marks a message offline exactly when a non-empty
 * time is given, and the two-argument form passes an empty time, so OfflineMess is false.
 */
namespace VelsaNix.Data
{
    public class BuddyMessage
    {
        public string Nick;
        public string Message;
        public string Time;
        public bool OfflineMess;
        public string ConferenceID;


        public BuddyMessage(string sNick, string sMess, string sTime)
        {
            this.Nick = sNick;
            this.Message = sMess;
            this.Time = sTime;

            this.OfflineMess = !string.IsNullOrEmpty(this.Time);
        }
        public BuddyMessage(string sNick, string sMess)
            : this(sNick, sMess, string.Empty)
        {
        }



        public BuddyMessage(string sNick, string sMess, string confID, string sTime)
            : this(sNick, sMess, string.Empty)
        {
            this.ConferenceID = confID;           
        }
    }
}
