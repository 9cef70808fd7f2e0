/*
 * Names four handler kinds by numeric value; 1000 follows 1001.
 */
namespace VelsaNix.Handlers
{
    public enum MsgCommandTypes
    {
        ChatHandler = 1,
        DatingHandler = 3,
        AddFriendHandler = 1001,
        ConferenceHandler = 1000,
    }
}
