/*
 * Pairs an integer index with a status string; the constructor stores both public fields exactly
 * as given.
 */
namespace VelsaNix.Data
{
    using System;
    using System.Runtime.CompilerServices;

    public class OnlineBuddy
    {
        public int Index;
        public string StatusString;

        public OnlineBuddy(int index, string status)
        {
            this.Index = index;
            this.StatusString = status;
        }
    }
}
