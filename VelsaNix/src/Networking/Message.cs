/*
 * Holds a message's type, its command type and a payload in a memory stream, and reports the
 * length of the message as 8 bytes for the two type fields plus the payload.
 */
using System;
using System.IO;

namespace VelsaNix.Networking
{
	public class Message
	{
		private int type;
		private int commandType;
		private MemoryStream data;
		
		public Message(int type, int commandType, byte[] aData)
		{
			this.type = type;
			this.commandType = commandType;
			
			this.data = new MemoryStream();
			if (aData != null) {
				data.Write(aData, 0, aData.Length);
			}
			// The position is rewound so that the payload is read from its start.
			data.Position = 0;
		}
		
		public Message(int type, int commandType) : this(type, commandType, null)
		{
		}
		
		public int CommandType {
			set { commandType = value; }
			get { return commandType; }
		}
		
		public MemoryStream Data {
			get { return data; }
			set { data = value; }
		}
		
		public int Type {
			get { return type; }
			set { type = value; }
		}
		
		public override string ToString()
		{
			return "[MESSAGE]\r\n" +
				"\tType = " + type + "\r\n" +
				"\tCommandType = " + commandType + "\r\n" +
				"\tData length = " + data.Length + "\r\n" +
				"[\\MESSAGE]";
		}
		
		public int MessageLength {
			get {
				int length = 8; // (type + commandType)
				// The length counts bytes only up to Position, not to Length. A message built from
				// 10 bytes has position 0 and reports 8, while a payload written through Data that
				// ends at position 12 reports 8 + 12 = 20.
				if (data != null && data.Position <= data.Length && data.Position <= data.Capacity) {
					length += (int)data.Position;
				}
				return length;
			}
		}
	}
}
