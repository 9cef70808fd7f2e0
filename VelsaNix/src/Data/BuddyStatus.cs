using System.Windows.Forms;

namespace VelsaNix.Data
{
    /// <summary>
    /// Values are numeric and may be exchanged as integers, so keep the numbers fixed.
    /// </summary>
    public enum BuddyStatus
    {
        STATUS_OFFLINE = 0,
        STATUS_ONLINE = 1,
        STATUS_INVISIBLE = 2,
		STATUS_BOT = 3,
        // Other names the login pages use for the same values.
        Online = STATUS_ONLINE,
        Available = STATUS_ONLINE,
        Invisible = STATUS_INVISIBLE,
    }
}
