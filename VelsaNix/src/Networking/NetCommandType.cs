namespace VelsaNix.Networking
{
    /// <summary>
    /// CommandType values CNetwork routes on.
    /// </summary>
    public enum NetCommandType
    {
        YahooCommand = 2,
    }
}
