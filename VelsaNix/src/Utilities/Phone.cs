using System;
using System.Runtime.InteropServices;

namespace VelsaNix.Utilities
{
    public class Phone
    {
        /// <summary>
        /// The return value of PhoneMakeCall is not checked, so a failed call is silent.
        /// </summary>
        [DllImport("phone.dll")]
        private static extern IntPtr PhoneMakeCall(ref PhoneMakeCallInfo ppmci);
 
        /// <summary>
        /// Only one of these two flags is ever set.
        /// </summary>
        static long PMCF_DEFAULT = 0x00000001L;
        static long PMCF_PROMPTBEFORECALLING = 0x00000002L;
        /// <summary>
        /// Structure used to make a phone call with PhoneMakeCall.
        /// </summary>
        /// <remarks>It's not given as a fullname because it's an internal structure used only in PhoneMakeCall().</remarks>
        struct PhoneMakeCallInfo
        {
            /// <summary>
            /// Size of the structure.
            /// </summary>
            public IntPtr cbSize;

            /// <summary>
            /// Flags for making the phone call (a combination of the PhoneMakeCallFlags enumeration items).
            /// </summary>
            public IntPtr dwFlags;

            /// <summary>
            /// Number to dial.
            /// </summary>
            public IntPtr pszDestAddress;

            /// <summary>
            /// Optional. Default to NULL. Passed to line.
            /// </summary>
            public IntPtr pszAppName;

            /// <summary>
            /// Optional. Default to NULL. Passed to line.
            /// </summary>
            public IntPtr pszCalledParty;

            /// <summary>
            /// Optional. Default to NULL. Passed to line.
            /// </summary>
            public IntPtr pszComment;
        }

        public static void MakeCall(string PhoneNumber)
        {
            // Dials without asking the user first.
            MakeCall(PhoneNumber, false);
        }

        public static void MakeCall(string PhoneNumber, bool PromptBeforeCall)
        {
            unsafe
            {
                // Appending the terminator before ToCharArray places it inside the pinned buffer,
                // right after the digits.
                PhoneNumber += '\x0000';                    // A C string must be null terminated
                char[] pNumber = PhoneNumber.ToCharArray();

                // The pointer in pszDestAddress stays valid only inside this block, so the call
                // must happen here.
                fixed (char* pPhoneNumber = pNumber)        // We use the fixed statement to prevent the garbage collector from moving the string
                {
                    PhoneMakeCallInfo pmci = new PhoneMakeCallInfo();
                    // cbSize lets the native side check the layout. With six IntPtr fields this is
                    // 24 bytes on a 32-bit device.
                    pmci.cbSize = (IntPtr)Marshal.SizeOf(pmci);            // Size of the structure
                    pmci.pszDestAddress = (IntPtr)pPhoneNumber;            // Pointer to the phone number

                    // Do we ask the user if she's sure to make the call ?
                    if (PromptBeforeCall)
                        pmci.dwFlags = (IntPtr)PMCF_PROMPTBEFORECALLING;
                    else
                        pmci.dwFlags = (IntPtr)PMCF_DEFAULT;

                    PhoneMakeCall(ref pmci);        // Making the phone call
                }
            }
        }

    }

    #region -- SIM Routines -- 
    /// <summary>
    /// Routines to read and write SIM information
    /// </summary>
    public class Sim
    {
        /// <summary>
        /// In each of these native calls, a nonzero result means failure, and the methods below
        /// throw on it.
        /// </summary>
        [DllImport("sms.dll")]
        private static extern IntPtr SmsGetPhoneNumber(IntPtr psmsaAddress);
        [DllImport("cellcore.dll")]
        private static extern IntPtr SimGetRecordInfo(IntPtr hSim, IntPtr dwAddress, ref SimRecord lpSimRecordInfo);
        [DllImport("cellcore.dll")]
        private static extern IntPtr SimInitialize(IntPtr dwFlags, IntPtr lpfnCallBack, IntPtr dwParam, out IntPtr lphSim);
        [DllImport("cellcore.dll")]
        private static extern IntPtr SimReadRecord(IntPtr hSim, IntPtr dwAddress, IntPtr dwRecordType, IntPtr dwIndex,byte[] lpData, IntPtr dwBufferSize, ref IntPtr lpdwBytesRead);
        [DllImport("cellcore.dll")]
        private static extern IntPtr SimDeinitialize(IntPtr hSim);

 
        /// <summary>
        /// Structure used to describe one particular record of information on the SIM
        /// </summary>
        struct SimRecord
        {
            public IntPtr cbSize;
            public IntPtr dwParams;
            public IntPtr dwRecordType;
            public IntPtr dwItemCount;
            public IntPtr dwSize;
        }

        /// <summary>
        /// Fetches the phone number
        /// </summary>
        /// <returns>Phone number</returns>
        /// <remarks>will throw an exception if the phone number cannot be found</remarks>
        public static unsafe PhoneAddress GetPhoneNumber()
        {
            PhoneAddress pa = new PhoneAddress();

            // The native call fills this buffer. It must be pinned for the whole call and the
            // reads that follow.
            byte[] bData = new byte[516];
            fixed (byte* p = bData)
            {
                IntPtr result = SmsGetPhoneNumber((IntPtr)p);
                if (result != IntPtr.Zero)
                {
                    throw new System.Exception("Could not get phone number from SIM");
                }

                //first int in the structure is the Phone Number Type
                byte* ptr = p;
                // The address type is a 32-bit value at the start of the buffer.
                pa.AddressType = (AddressType)Marshal.ReadInt32((IntPtr)ptr);

                //Then move on and use marshall class to get string from the strucure.. neet huh.. ? ;)
                ptr += Marshal.SizeOf(pa.AddressType);

                // The UTF-16 address runs from just after the type field up to its null
                // terminator.
                pa.Address = Marshal.PtrToStringUni((IntPtr)ptr);
            }
            return pa;
        }

        /// <summary>
        /// This record address is passed to both SimGetRecordInfo and SimReadRecord.
        /// </summary>
        static long SERVICE_PROVIDER = 0x00006f46;
 
        /// <summary>
        /// Retrieves Service Provider information from the SIM into a string
        /// </summary>
        /// <returns>Service Provider String</returns>
        /// <remarks>On exception, this function will throw an exception if the 
        /// details cannot be read from the SIM</remarks>
        public static string GetServiceProvider()
        {
            // Use this as work area for all connections to Sim
            IntPtr hSim;
            // Initialise the connection
            IntPtr result = SimInitialize(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out hSim);
            if (result != IntPtr.Zero)
            {
                throw new System.Exception("Could not initialize SIM");
            }
            SimRecord sr = new SimRecord();
            // cbSize must be set before SimGetRecordInfo fills in the rest.
            sr.cbSize = (IntPtr)Marshal.SizeOf(sr);

            // Get details about the Service Provider information
            result = SimGetRecordInfo(hSim, (IntPtr)SERVICE_PROVIDER, ref sr);
            if (result != IntPtr.Zero)
            {
                throw new System.Exception("Could not read the service provider information from the SIM");
            }

            // Create a buffer to copy the information into
            byte[] b = new byte[(int)sr.dwSize + 1];
            IntPtr bytesread = IntPtr.Zero;
            // Only the first record is read, and b.Length is passed as the buffer limit.
            result = SimReadRecord(hSim, (IntPtr)SERVICE_PROVIDER, sr.dwRecordType, IntPtr.Zero, b, (IntPtr)b.Length, ref bytesread);
            if (result != IntPtr.Zero)
            {
                throw new System.Exception("Could not read the service provider from the SIM");
            }

            // Keep only the printable characters
            byte[] name = new byte[(int)bytesread];
            int pos = 0;
            // Bytes outside 20 to 124 are dropped. For example, bytes 0x41 0xFF 0x42 become "AB".
            for (int i = 0; i < (int)bytesread; i++)
            {
                if ((int)b[i] > 19 && (int)b[i] < 125)
                {
                    name[pos] = b[i];
                    pos++;
                }
            }
            // disconnect from the SIM
            SimDeinitialize(hSim);
            // Only the pos kept bytes are decoded; the rest of name stays unused.
            return System.Text.Encoding.ASCII.GetString(name, 0, pos);

        }
    }
    #endregion
}
