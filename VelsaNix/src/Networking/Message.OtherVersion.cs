/*
 * Holds one message as two integer codes plus a payload MemoryStream that callers read or write
 * directly; MessageLength depends on the stream's Position, not its Length.
 */
namespace VelsaNix.Networking
{
    using System;
    using System.IO;

    public class Message
    {
        private int type;
        private int commandType;
        private MemoryStream data;
        /// <summary>
        /// Copies aData, when given, into a new stream and rewinds it to 0, so a freshly built
        /// message's MessageLength is 8 whatever aData held.
        /// </summary>
        public Message(int type, int commandType, byte[] aData)
        {
            this.type = type;
            this.commandType = commandType;
            this.data = new MemoryStream();
            if (aData != null)
            {
                this.data.Write(aData, 0, aData.Length);
            }
            this.data.Position = 0;
        }
        public Message(int type, int commandType) : this(type, commandType, null)
        {
        }
        public int CommandType
        {
            get
            {
                return this.commandType;
            }
            set
            {
                this.commandType = value;
            }
        }
        public MemoryStream Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }
        public int Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }
        public override string ToString()
        {
            return string.Concat(new object[] { "[MESSAGE]\r\n\tType = ", this.type, "\r\n\tCommandType = ", this.commandType, "\r\n\tData length = ", this.data.Length, "\r\n[\\MESSAGE]" });
        }
        public int MessageLength
        {
            get
            {
                // Adds Position, so writing 10 bytes to a new message gives 18. A null stream, or
                // a Position beyond Length or Capacity, gives 8.
                int length = 8;
                if ((this.data != null) && ((this.data.Position <= this.data.Length) && (this.data.Position <= this.data.Capacity)))
                {
                    length += (int)this.data.Position;
                }
                return length;
            }
        }
    }
}
