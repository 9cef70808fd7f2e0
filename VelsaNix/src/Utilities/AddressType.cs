namespace VelsaNix.Utilities
{
    /// <summary>
    /// Phone number address type.
    /// </summary>
    public enum AddressType
    {
        /// <summary>
        /// Zero is the default, so a new PhoneAddress has type Unknown until it is set.
        /// </summary>
        Unknown = 0,
        International = 1,
        National = 2,
        NetworkSpecific = 3,
        Subscriber = 4,
        Alphanumeric = 5,
        Abbreviated = 6
    }
}
