/*
 * Pairs a position index with a status string; both fields are public and freely writable.
 */
using System;
using VelsaNix.Utilities;

namespace VelsaNix.Data
{
    public class OnlineBuddy
    {
        public Int32 Index;
        public String StatusString;

        public OnlineBuddy(Int32 index, String status)
        {
            Index = index;
            StatusString = status;
        }
    }
}
