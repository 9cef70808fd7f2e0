/*
 * Writes and reads primitive values on streams in big-endian byte order. A byte array is written
 * as a 4-byte count followed by the bytes, and a string as a 4-byte count followed by 2-byte
 * chars. A DateTime is written as seven ints, from year down to millisecond. Every fixed-size read
 * first checks the bytes that remain and throws IndexOutOfRangeException if too few are left.
 * ReadBytes and ReadString instead return null on a bad count.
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
		
		public static void WriteBoolean(bool b, Stream stream)
		{
			if(b) {
				stream.WriteByte(1);
			} else {
				stream.WriteByte(0);
			}
		}
		
		public static void WriteBytes(byte[] b, int offset, int count, Stream stream)
		{
			WriteInt(count, stream);
			stream.Write(b, offset, count);
		}
		
		public static void WriteBytes(byte[] b, Stream stream)
		{
			WriteBytes(b, 0, b.Length, stream);
		}
		
		public static void WriteShort(short s, Stream stream)
		{
			// The high byte comes first, so 0x1234 is written as 0x12 and then 0x34.
			for (int i = 1; i >= 0; i--)
				stream.WriteByte((byte)(s >> (i * 8)));     
		}
		
		public static void WriteInt(int i, Stream stream)
		{
			for (int j = 3; j >= 0; j--)
				stream.WriteByte((byte)(i >> (j * 8))); 
		}
		
		public static void WriteInt(int i, Socket socket)
		{
			// The four bytes are built in memory so that they go out in a single Send call.
			MemoryStream tempStream = new MemoryStream();

			WriteInt(i, tempStream);
			socket.Send(tempStream.ToArray());
		}
		
		public static void WriteLong(long l, Stream stream)
		{
			for (int i = 7; i >= 0; i--)
				stream.WriteByte((byte)(l >> (i * 8)));
		}
		
		public static void WriteChar(char c, Stream stream)
		{
			WriteShort((short)c, stream);
		}
		
		/// <summary>
		/// Each char takes 2 bytes after a 4-byte count, so "ab" takes 4 + 2*2 = 8 bytes. A null
		/// string is written as an empty one, a count of 0, so the fields after it still line up.
		/// </summary>
		public static void WriteString(string s, Stream stream)
		{
			if (s != null)
			{
				int len = s.Length;
				WriteInt(len, stream);
				for (int i = 0; i < len; i++)
				{
					WriteChar(s[i], stream);
				}
			}
			else
				WriteInt(0, stream);
		}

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

		private static void CheckRange(Stream stream, int neededLen)
		{
			// Uses Length and Position, so reads need a stream that supports both.
			long remainingLen = stream.Length - stream.Position;
			if (neededLen > remainingLen)
			{
				throw new System.IndexOutOfRangeException();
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

		public static byte[] ReadBytes(Stream stream)
		{
			int len;
			try
			{
				// A short stream or a count that exceeds what remains gives null here instead of
				// an exception.
				len = ReadInt(stream);
				CheckRange(stream, len);
			}
			catch
			{
				return null;
			}
			byte[] b = new byte[len];
			stream.Read(b, 0, len);
			return b;
		}

		public static short ReadShort(Stream stream)
		{
			CheckRange(stream, 2);

			short s = 0;
			for (int i = 0; i < 2; i++)
			{
				s <<= 8;
				s |= (short)stream.ReadByte();
			}
			return s;
		}

		public static int ReadInt(Stream stream)
		{
			CheckRange(stream, 4);

			int val = 0;
			for (int i = 0; i < 4; i++)
			{
				val <<= 8;
				// CheckRange has already made sure that four bytes remain, so ReadByte never
				// returns -1 here. For example, 00 00 01 00 gives 256.
				val |= stream.ReadByte();
			}
			return val;
		}

		public static long ReadLong(Stream stream)
		{
			CheckRange(stream, 8);

			long val = 0;
			for (int i = 0; i < 8; i++)
			{
				val <<= 8;
				val |= (long)(0xFF & stream.ReadByte());
			}
			return val;
		}

		public static char ReadChar(Stream stream)
		{     
			return (char)ReadShort(stream);
		}

		public static DateTime ReadDateTime(Stream stream)
		{
			int year = ReadInt(stream);
			int month = ReadInt(stream);
			int day = ReadInt(stream);
			int hour = ReadInt(stream);
			int min = ReadInt(stream);
			int sec = ReadInt(stream);
			int msec = ReadInt(stream);
				
			// The DateTime constructor throws if the fields read do not form a valid date or time.
			return new DateTime(year, month, day, hour, min, sec, msec);	
		}

		public static string ReadString(Stream stream)
		{
			int len = ReadInt(stream);
			// Each char needs 2 bytes, so a count of 3 needs 6 bytes left. The count is checked
			// before anything is allocated, and a negative count gives null.
			if (len < 0 || (long)len * 2 > stream.Length - stream.Position)
			{
				return null;
			}
			try
			{
				char[] value = new char[len ];

				for (int i = 0; i < len; i++)
				{
					try
					{
						value[i] = ReadChar(stream);
					}
					catch
					{
						// A char that cannot be read ends the whole string as null.
						return null;
					}
				}
				return new string(value);
			}
			catch (OutOfMemoryException )
			{
				// Unlike the other failures, running out of memory gives an empty string rather
				// than null.
				return String.Empty;
			}
		}

	}
}
