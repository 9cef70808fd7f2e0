namespace VelsaNix.Networking
{
    /// <summary>
    /// CommandType values CNetwork routes on; CNetwork.2 uses the literal 2 for Yahoo.
    /// </summary>
    public enum NetCommandType
    {
        YahooCommand = 2,
    }
}
