/*
 * Subscribes one shared handler to the network singleton's message and connection events and turns
 * ADD_FRIEND traffic into listener calls. Each event carries an IsSolved flag that this class
 * checks and sets. An event already claimed by another subscriber is skipped here, and one claimed
 * here is marked for later subscribers. ProcessMessage reads each payload field by field from
 * message.Data in a fixed order, so the reads must match the order the sender writes them. Avatar
 * IDs met while parsing also trigger image requests through VelsanixOutService.
 */
using System;
using System.Collections.Generic;
using VelsaNix.Networking;
using VelsaNix.Data;
using VelsaNix.Services;


namespace VelsaNix.Handlers
{
	/// <summary>
	/// Singleton that receives ADD_FRIEND traffic from the Velsanix network and forwards it to
	/// Listener; Listener must be set before any message arrives, since every callback dereferences
	/// it.
	/// </summary>
	public class AddFriendHandler
	{
		private static AddFriendHandler m_Instance = null;
		private IVelsanixInService m_Listener;
		public static string m_sSessionID;

		public static AddFriendHandler GetInstance()
		{
			if (m_Instance == null) m_Instance = new AddFriendHandler();
			return m_Instance;
		}

		public IVelsanixInService Listener
		{
			get
			{
				return m_Listener;
			}
			set
			{
				m_Listener = value;
			}
		}

		protected AddFriendHandler()
		{
			SetMessageHandlers();
		}
		public static string SessionID
		{
			get { return m_sSessionID; }
		}
		public void RemoveMessageHandlers()
		{
			CNetwork velsanix = CNetwork.GetInstance(NetworkInstance.Velsanix);
			//Remove event handlers
            velsanix.OnNewMessage -= new CNetwork.OnNewMessageEvent(this.ProcessMessage);
            velsanix.OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(this.OnConnectionFail);
            velsanix.OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(this.OnDisconnectError);
		}

		public void SetMessageHandlers()
		{
			CNetwork velsanix = CNetwork.GetInstance(NetworkInstance.Velsanix);

			//delete first to preventing multiple instance of handlers			
			velsanix.OnNewMessage -= new CNetwork.OnNewMessageEvent(this.ProcessMessage);
			velsanix.OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(this.OnConnectionFail);
			velsanix.OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(this.OnDisconnectError);
			
			//Add event handlers
			velsanix.OnNewMessage += new CNetwork.OnNewMessageEvent(this.ProcessMessage);
			velsanix.OnConnectionFail += new CNetwork.OnNetworkConnectionEvent(this.OnConnectionFail);
			velsanix.OnDisconnectError += new CNetwork.OnNetworkConnectionEvent(this.OnDisconnectError);
		}

		protected void OnConnectionFail(object sender, NetworkConnectionArgs e)
		{
			// Only the first subscriber to see the error reports it; setting IsSolved tells later
			// subscribers to leave it alone.
			if (!e.IsSolved)
			{
				Listener.OnConnectionFail();
				e.IsSolved = true;
				System.Diagnostics.Debug.WriteLine("ConnectionFail in ChatHandler.");
			}
		}

		protected void OnDisconnectError(object sender, NetworkConnectionArgs e)
		{
			if (!e.IsSolved)
			{
				Listener.OnDisconnectError();
				e.IsSolved = true;
				System.Diagnostics.Debug.WriteLine("Disconnect Error in ChatHandler.");
			}
		}

		protected void ProcessMessage(object sender, NetworkMessageArgs e)
		{
			if (e.IsSolved) return;
			if (e.Message.CommandType != (short)MessageType.ADD_FRIEND)
				return;

			// The message is claimed before the switch runs, so an ADD_FRIEND subtype not listed
			// below is still consumed here and reaches no other handler.
			e.IsSolved = true;
			Message message = e.Message;
			System.Diagnostics.Debug.WriteLine(message.Type);
			switch (message.Type)
			{
				case (int)PublicMessageType.R_ADD_FRIEND:
					bool result = SerializerHelper.ReadBoolean(message.Data);
					string buddy = SerializerHelper.ReadString(message.Data);
					if(result)
					{
                        // These three fields are present only when result is true. They are read
                        // in this order, although the listener call takes status and statusString
                        // before fullName.
                        string fullName = SerializerHelper.ReadString(message.Data);
                        int status = SerializerHelper.ReadInt(message.Data);
                        string statusString = SerializerHelper.ReadString(message.Data);
						m_Listener.OnAddFriendSuccess(buddy,  status, statusString , fullName);
					}
					else
						m_Listener.OnAddFriendFail(buddy);
					break;
				case (int)MessageType.REQ_ADD_ME:
					string nick = SerializerHelper.ReadString(message.Data);
					m_Listener.OnSomeOneAddMe(nick);
					break;
				case (int)MessageType.ONLINE_CHANGE:
					string fname = SerializerHelper.ReadString(message.Data);
					int count = SerializerHelper.ReadInt(message.Data);
					List<int> imageIDList = new List<int>();

					for(int i = 0; i<count; i++)
					{
						int imageID = SerializerHelper.ReadInt(message.Data);
						imageIDList.Add(imageID);
						// Shifting left and then arithmetically right by 16 keeps the low 16 bits,
						// sign-extended. For example, 0x00050003 becomes 3 and 0x0001FFFF becomes
						// -1.
						short avatarID = (short)(imageID << 16 >> 16);
						VelsanixOutService.requestImage(avatarID);
					}

					int[] imageIDs = imageIDList.ToArray();
					m_Listener.onChangeAvatarOf(fname, imageIDs);
					break;
				case (int)MessageType.R_BUDDY_LIST:
					int key = SerializerHelper.ReadInt(message.Data);
					BuddyList buddyList = new BuddyList();
					int bCount = SerializerHelper.ReadInt(message.Data);

					for (int i = 0; i<bCount; i++)
					{
						string belongGroup = SerializerHelper.ReadString(message.Data);
						string displayName = SerializerHelper.ReadString(message.Data);
						string fullName = SerializerHelper.ReadString(message.Data);
						short status = SerializerHelper.ReadShort(message.Data);
						// Status is read as two bytes and extendStatus as one byte, so these read
						// widths must match the sender's record layout.
						int extendStatus = SerializerHelper.ReadByte(message.Data);
						string uid = SerializerHelper.ReadString(message.Data);

						//Get list of avatar
						byte avatarCount = SerializerHelper.ReadByte(message.Data);
						int[] avatarIDs = new int[avatarCount];
						for(int j = 0; j < avatarCount; j++)
						{
							avatarIDs[j] = SerializerHelper.ReadInt(message.Data);
                            short avatarID = (short)(avatarIDs[j] << 16 >> 16);
                            VelsanixOutService.requestImage(avatarID);
						}

						//Create a new buddy
						Buddy newBuddy = new Buddy(displayName, fullName, extendStatus, uid, avatarIDs, status, i);
						
						//Add to a group.
						if (status == 8 || status == 4)
						{
							buddyList.AddBuddyToGroup(belongGroup, newBuddy);
						}
						
					}
					Listener.OnFullVelsanixListComing(buddyList);
					break;
			}
		}
	}
}
