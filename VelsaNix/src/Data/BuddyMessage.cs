/*
 * Holds one chat message as public fields. The constructors chain so that every path sets
 * OfflineMess from whether a time string was given: any non-empty time gives true, null or empty
 * gives false.
 */
namespace VelsaNix.Data
{
    public class BuddyMessage
    {
        public string Nick;
        public string Message;
        public string Time;
        public bool OfflineMess;
        public Buddy bd;
        public string ConferenceID;

        public BuddyMessage(string sNick, string sMess, string sTime)
        {
            Nick = sNick;
            Message = sMess;
            Time = sTime;
            OfflineMess = !string.IsNullOrEmpty(Time);
        }
        public BuddyMessage(string sNick, string sMess, string sTime, Buddy buddy)
        {
            Nick = sNick;
            Message = sMess;
            Time = sTime;
            bd = buddy;
            OfflineMess = !string.IsNullOrEmpty(Time);
        }
        public BuddyMessage(string sNick, string sMess)
            : this(sNick, sMess, string.Empty)
        {
        }
        public BuddyMessage(string sNick, string sMess, Buddy buddy)
            : this(sNick, sMess, string.Empty, buddy)
        {
        }

        /// <summary>
        /// Chains with an empty time, so Time is empty and OfflineMess is false here; the
        /// conference id is stored afterwards.
        /// </summary>
        public BuddyMessage(string sNick, string sMess, string confID, string sTime)
            : this(sNick, sMess, string.Empty)
        {
            ConferenceID = confID;
        }

    }
}
