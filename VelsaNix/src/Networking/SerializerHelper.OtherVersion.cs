/*
 * Writes and reads primitive values, byte arrays, strings and dates on a stream in a fixed binary
 * layout, with every multi-byte number big-endian. Each Read method consumes exactly the bytes its
 * Write counterpart produced, so a message is decoded by calling the readers in the same order the
 * writers were called. Arrays and strings carry a 4-byte length prefix written by WriteInt. The
 * readers call CheckRange first, which uses Length and Position and so needs a seekable stream. A
 * stream that is too short raises IndexOutOfRangeException, which ReadBytes and ReadString return
 * as null.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace VelsaNix.Networking
{
	public class SerializerHelper
	{
        public static void WriteByte(byte b, Stream stream)
		{
			stream.WriteByte(b);
        }

        /// <summary>
        /// Only 1 or 0 is written; ReadBoolean treats any byte other than 1 as false.
        /// </summary>
        public static void WriteBoolean(bool b, Stream stream)
		{
			if (b)
            {
                stream.WriteByte(1);
            }
            else
            {
                stream.WriteByte(0);
            }
        }

        /// <summary>
        /// Only the count bytes from offset are written, and count is the prefix, so the reader
        /// gets an array of length count.
        /// </summary>
        public static void WriteBytes(byte[] b, int offset, int count, Stream stream)
		{
			// Ghi số byte cần ghi.
			WriteInt(count, stream);
            
			// Ghi dữ liệu
			stream.Write(b, offset, count);
        }

        /// <summary>
        /// Ghi mảng byte xuống luồng.
        /// </summary>
        public static void WriteBytes(byte[] b, Stream stream) 
		{
			// Ghi số byte cần ghi.
			WriteInt(b.Length, stream);
            
			// Ghi dữ liệu
			stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// High byte first: i = 1 writes bits 8-15, then i = 0 writes bits 0-7, so 0x1234 goes out
        /// as 12 34.
        /// </summary>
        public static void WriteShort(short s, Stream stream)
		{
            for (int i = 1; i >= 0; i--)
            {
                stream.WriteByte((byte)(s >> (i * 8)));
            }
        }

        /// <summary>
        /// k &lt;&lt; 3 is k * 8, so 0x01020304 is written as 01 02 03 04.
        /// </summary>
        public static void WriteInt(int i, Stream stream)
		{
			for (int k = 3; k >= 0; k--)
            {
                stream.WriteByte((byte)(i >> (k << 3)));
            }
        }

		/// <summary>
		/// Builds the same 4 bytes in memory and hands them to a single Send call instead of
		/// writing byte by byte to the socket.
		/// </summary>
		public static void WriteInt(int i, Socket socket)
		{
			MemoryStream m = new MemoryStream();
			WriteInt(i, m);
			socket.Send(m.ToArray());
		}

        public static void WriteLong(long l, Stream stream)
		{
			for (int k = 7; k >= 0; k--)
            {
                stream.WriteByte((byte)(l >> (k << 3)));
            }
        }

        /// <summary>
        /// A char is written as its UTF-16 code unit cast to short: two bytes, high byte first.
        /// </summary>
        public static void WriteChar(char c, Stream stream)
		{
			WriteShort((short)c, stream);
        }

		public static void WriteString(string s, Stream stream)
		{
			// Null goes out as an empty string, so the fields after it still line up.
			if (s == null)
				s = string.Empty;

			// The length counts UTF-16 code units, so "ab" becomes 00 00 00 02 00 61 00 62, which
			// is 4 + 2n bytes in all.
			int iStrLen = s.Length;
			WriteInt(iStrLen, stream);
			for (int i = 0; i < iStrLen; ++i)
			{
				WriteChar(s[i], stream);
			}
		}

		/// <summary>
		/// Seven 4-byte fields make 28 bytes, and ReadDateTime reads them in this order. The value
		/// read back holds nothing finer than milliseconds, and it holds no Kind.
		/// </summary>
		public static void WriteDateTime(DateTime dateTime, Stream stream)
		{
			WriteInt(dateTime.Year, stream);
			WriteInt(dateTime.Month, stream);
			WriteInt(dateTime.Day, stream);
			WriteInt(dateTime.Hour, stream);
			WriteInt(dateTime.Minute, stream);
			WriteInt(dateTime.Second, stream);
			WriteInt(dateTime.Millisecond, stream);
		}


		/// <summary>
		/// Throws before any byte is read, so a failed check leaves Position where it was.
		/// </summary>
		private static void CheckRange(Stream stream, int neededLen)
		{
			long remaining = stream.Length - stream.Position;
			if (neededLen > remaining)
			{
				// Không đủ byte còn lại trong stream.
				throw new IndexOutOfRangeException();
			}
		}

		public static byte ReadByte(Stream stream)
		{
			CheckRange(stream, 1);

			return (byte)stream.ReadByte();
		}

		public static bool ReadBoolean(Stream stream)
		{
			return ReadByte(stream) == 1;
		}
		
		/// <summary>
		/// Returns null when the length prefix, or the data it promises, is not all there. If only
		/// the second check fails, the prefix's 4 bytes have already been consumed.
		/// </summary>
		public static byte[] ReadBytes(Stream stream)
		{
			int len;
			try
			{
				len = ReadInt(stream);
				CheckRange(stream, len);
			}
			catch
			{
				return null;
			}
			byte[] bytes = new byte[len];
            
            stream.Read(bytes, 0, len);
			return bytes;
		}

        /// <summary>
        /// Builds the value high byte first, matching WriteShort. After CheckRange, each ReadByte
        /// returns 0-255 and never the end-of-stream -1.
        /// </summary>
        public static short ReadShort(Stream stream)
		{
			CheckRange(stream, 2);

			short value = 0;
			for (int i = 0; i < 2; i++)
			{
				value <<= 8;
				value |= (short)stream.ReadByte();
			}

			return value;
        }

        /// <summary>
        /// Each pass shifts the earlier bytes up by 8 and ORs in the next byte, so 01 02 03 04
        /// reads back as 0x01020304.
        /// </summary>
        public static int ReadInt(Stream stream)
		{
			CheckRange(stream, 4);

			int value = 0;
			for (int i = 0; i < 4; i++)
			{
				value <<= 8;
				value |= stream.ReadByte();
			}

			return value;
        }

        /// <summary>
        /// The 0xff mask and the uint cast keep each byte to 8 bits before it is ORed into the
        /// long.
        /// </summary>
        public static long ReadLong(Stream stream)
		{
			CheckRange(stream, 8);

			long value = 0;
            for (int i = 0; i < 8; i++)
            {
                value <<= 8;
                value |= (uint) (0xff & stream.ReadByte());
            }
			return value;
		}

        public static char ReadChar(Stream stream)
		{
            return (char)ReadShort(stream);
        }

		/// <summary>
		/// new DateTime throws ArgumentOutOfRangeException if the decoded fields do not form a
		/// valid date and time.
		/// </summary>
		public static DateTime ReadDateTime(Stream stream)
		{
			int year = ReadInt(stream);
			int month = ReadInt(stream);
			int day = ReadInt(stream);
			int hour = ReadInt(stream);
			int minute = ReadInt(stream);
			int second = ReadInt(stream);
			int millisecond = ReadInt(stream);

			return new DateTime(year, month, day, hour, minute, second, millisecond);
		}

        /// <summary>
        /// Reads the length prefix, then that many 2-byte chars. A char that fails to read gives
        /// null, and an OutOfMemoryException while allocating gives an empty string.
        /// </summary>
        public static string ReadString(Stream stream)
		{
			int length = ReadInt(stream);
			// A length the rest of the stream cannot hold reads as null before anything is allocated.
			if ((long)length * 2 > stream.Length - stream.Position)
				return null;
			try
			{
				char[] ca = new char[length];

				for (int i = 0; i < length; i++)
				{
					try
					{
						ca[i] = SerializerHelper.ReadChar(stream);
					}
					catch
					{
						return null;
					}
				}

				return new string(ca);
			}
			catch (OutOfMemoryException e)
			{
                return string.Empty;
			}
        }
	}
}
