using System;
using System.Text;
using System.Runtime.InteropServices;

namespace VelsaNix.Utilities {
    /// <summary>
    /// It uses the SIM API to collect information from the SIM card
    /// </summary>
    public class Sim {
		/// <summary>
		/// A constant indicating the Service Provider entry
		/// </summary>
		protected static long SERVICE_PROVIDER = 0x6F46;

		/// <summary>
		/// A structure containing record info
		/// </summary>
		struct SimRecord {
			public IntPtr cbSize;
			public IntPtr dwParams;
			public IntPtr dwRecordType;
			public IntPtr dwItemCount;
			public IntPtr dwSize;
		}

		/// <summary>
		/// The DLL wrapper around the SIM API for getting phone number from a Windows Mobile device
		/// </summary>
		/// <param name="psmsaAddress">A pointer to a block of memory containing the SMS Address. The size of this block can be determined from the AddressType enumeration value.</param>
		[DllImport("sms.dll")]
		private static extern IntPtr SmsGetPhoneNumber(IntPtr psmsaAddress);

		/// <summary>
		/// The DLL wrapper around the SIM API for initializing SIM
		/// </summary>
		[DllImport("cellcore.dll")]
		private static extern IntPtr SimInitialize(IntPtr dwFlags, IntPtr lpfnCallBack, IntPtr dwParam, out IntPtr lphSim);

		/// <summary>
		/// The DLL wrapper around the SIM API for getting record info on some entry in SIM
		/// </summary>
		[DllImport("cellcore.dll")]
		private static extern IntPtr SimGetRecordInfo(IntPtr hSim,IntPtr dwAddress, ref SimRecord lpSimRecordInfo);

		/// <summary>
		/// The DLL wrapper around the SIM API for Reading a record from SIM
		/// </summary>
		[DllImport("cellcore.dll")]
		private static extern IntPtr SimReadRecord(IntPtr hSim, IntPtr dwAddress, IntPtr dwRecordType, IntPtr dwIndex, byte[] lpData, IntPtr dwBufferSize, ref IntPtr lpdwBytesRead);

		/// <summary>
		/// The DLL wrapper around the SIM API for Stop using SIM
		/// </summary>
		[DllImport("cellcore.dll")]
		private static extern IntPtr SimDeinitialize(IntPtr hSim);

		/// <summary>
		/// This function collects the SIM owner's phone number
		/// </summary>
		/// <returns>The phone address</returns>
		public static unsafe PhoneAddress GetPhoneNumber() {
			// Reads the SIM owner's number into a 516-byte buffer laid out as a 32-bit address
			// type followed by a Unicode string.
			PhoneAddress PhoneNo = new PhoneAddress();

			//The Unsafe/unmanaged code equivalent
			byte[] bytePtr = new byte[516];
			fixed(byte *pData = bytePtr) {
				// Get the phone number
				IntPtr hresult = SmsGetPhoneNumber((IntPtr)pData);
				// A nonzero HRESULT is failure; the exception is thrown before the buffer is
				// parsed.
				if(hresult != IntPtr.Zero)
					throw new Exception("Could not get phone number from SIM");

				byte * pDataRunner =pData;

				// Read the address type
				PhoneNo.AddressType = (AddressType)Marshal.ReadInt32((IntPtr)pDataRunner);

				// Advances past the address type field, four bytes when AddressType is int-backed,
				// to reach the address text.
				pDataRunner += Marshal.SizeOf(PhoneNo.AddressType);

				// Read the address string (unicode)
				PhoneNo.Address = Marshal.PtrToStringUni((IntPtr)pDataRunner);
			}

			return PhoneNo;
		}

		/// <summary>
		/// This function returns the Service Provider's name
		/// </summary>
		public static string GetServiceProvider() {
			// Opens a SIM handle, sizes and reads the service provider record, then keeps only
			// printable bytes as ASCII.
			IntPtr hSim;
			IntPtr hresult = SimInitialize(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out hSim);
			// Any nonzero HRESULT aborts here; the handle is only released on the success path at
			// the end.
			if (hresult != IntPtr.Zero)
				throw new Exception("Could not initialize SIM");

			SimRecord SimRecordInfo = new SimRecord();
			// cbSize must be set before the info call so the native side accepts the structure.
			SimRecordInfo.cbSize = (IntPtr)Marshal.SizeOf(SimRecordInfo);

			// Get Service Provider record sizes
			hresult = SimGetRecordInfo(hSim, (IntPtr)SERVICE_PROVIDER/*<-- The Service Provider Entry in SIM*/, ref SimRecordInfo);			
			if( hresult != IntPtr.Zero)
				throw new Exception("Could not read the service provider information from the SIM");

			// Get Service Provider string from the SIM
			byte[] Buffer=new byte[(int)SimRecordInfo.dwSize+1]; 

			IntPtr BytesRead = IntPtr.Zero;

			// The record index passed is zero, and the buffer is one byte larger than the reported
			// record size.
			hresult = SimReadRecord(hSim, (IntPtr)SERVICE_PROVIDER, SimRecordInfo.dwRecordType, IntPtr.Zero, Buffer, (IntPtr)Buffer.Length, ref BytesRead);
			if (hresult != IntPtr.Zero)
				throw new Exception("Could not read the service provider from the SIM");

			// Convert the buffer to a string
			byte[] pName=new byte[(int)BytesRead];

			// n counts kept bytes, so pName may end up only partly filled and only its first n
			// bytes are decoded.
			int n = 0;
			for(int i=0;i < (int)BytesRead;i++) {
				// Bytes from 0x14 through 0x7C are kept; padding, control bytes and higher values
				// are dropped, so any non-ASCII name characters are lost.
				if (Buffer[i] > 0x13 && Buffer[i]<0x7d) {
					pName[n++] = Buffer[i];
				}
			}

			// Reached only when every step succeeded; earlier throws leave the handle open.
			SimDeinitialize(hSim);

			return Encoding.ASCII.GetString(pName, 0, n);
		}
	}
}
