namespace VelsaNix.Utilities
{
    /// <summary>
    /// Address data type: type and value.
    /// </summary>
    public struct PhoneAddress
    {
        /// <summary>
        /// Tells how Address is to be read, for example as an international or a national number.
        /// </summary>
        public AddressType AddressType;
        public string Address;
    }
}
