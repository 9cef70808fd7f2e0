using System;
using System.Runtime.InteropServices;

namespace VelsaNix.Utilities {
    /// <summary>
    /// Static wrapper that asks the platform's phone.dll to place a voice call.
    /// </summary>
    public class Phone {
        [StructLayout(LayoutKind.Sequential)]
        private struct PhoneMakeCallInfo {
            /// <summary>
            /// Every field is IntPtr-sized so the layout matches the native structure; cbSize must
            /// hold the full structure size.
            /// </summary>
            public IntPtr cbSize;				//Indicates the total size of the structure
            public IntPtr dwFlags;				//Indicates that the current phone status should be returned if the phone is in use.
            public IntPtr pszDestAddress;		//Pointer to a null-terminated Unicode string that contains the full or partial number to call.
            public IntPtr pszAppName;			//Pointer to a null-terminated unicode string that identifies the client application making the call
            public IntPtr pszCalledParty;		//Pointer to a null-terminated unicode string that identifies the person being called.
            public IntPtr pszComment;			//Pointer to a null-terminated unicode string that holds a user comment.
        }

        static long PMCF_DEFAULT = 1;
        static long PMCF_PROMPTBEFORECALLING = 2;

        [DllImport("phone.dll")]
        static extern IntPtr PhoneMakeCall(ref PhoneMakeCallInfo ppmci);


        public static void MakeCall(string PhoneNumber) {
            MakeCall(PhoneNumber,false);
        }

        public static unsafe void MakeCall(string PhoneNumber,bool PromptBeforeCall) {
			// The native call reads a null-terminated Unicode string, so an explicit terminator is
			// appended before the characters are pinned.
			PhoneNumber += '\0';
            IntPtr HResult;
            char[] pszPhoneNumber = PhoneNumber.ToCharArray();

            //This is a C# equivalent of using the Unsafe/Unmanaged code option.
//			fixed makes sure that the garbage collector does not relocate these character variables to a different place while the reference pointer to that variable still exists and is being referenced.
			fixed(char* pPhoneNumberChar = pszPhoneNumber){
				// Fields left unset stay zero, so no application name, called party or comment is
				// passed.
				PhoneMakeCallInfo PhoneCallInfo = new PhoneMakeCallInfo();
				PhoneCallInfo.cbSize = (IntPtr)Marshal.SizeOf(PhoneCallInfo);
				PhoneCallInfo.pszDestAddress = (IntPtr)pPhoneNumberChar;
				if (PromptBeforeCall) {
					PhoneCallInfo.dwFlags = (IntPtr)PMCF_PROMPTBEFORECALLING;
				}
				else {
					PhoneCallInfo.dwFlags = (IntPtr)PMCF_DEFAULT;
				}
				// The result is stored but never checked, so a failed call is silent to the
				// caller.
				HResult = PhoneMakeCall(ref PhoneCallInfo);
			}
        }
    }
}
