/*
 * Provides a lazily created singleton that subscribes to the Velsanix network instance and turns
 * chat-conference commands into calls on Listener. SetMessageHandlers removes each handler before
 * adding it, so calling it again, after the constructor's first call, adds no duplicates. Each
 * handler ignores an event that is already marked solved and marks the ones it takes. Listener
 * must be set before any event arrives, because the handlers call it directly.
 */
namespace VelsaNix.Handlers
{
	using System.Collections.Generic;
	using VelsaNix.Networking;
	using VelsaNix.Services;

	public class ConferenceHandler
	{
		#region Singleton
		private static ConferenceHandler m_Instance = null;

		/// <summary>
		/// The first call creates the instance and, through the constructor, subscribes it to the
		/// network events.
		/// </summary>
		public static ConferenceHandler GetInstance()
		{
			if (m_Instance == null)
			{
				m_Instance = new ConferenceHandler();
			}

			return m_Instance;
		}
		#endregion

		private IVelsanixInService m_Listener;
		public IVelsanixInService Listener
		{
			get { return m_Listener; }
			set { m_Listener = value; }
		}
        
		public static string m_sSessionID;
		public static string SessionID
		{
			get { return m_sSessionID; }
		}

		protected ConferenceHandler()
		{
			SetMessageHandlers();
		}

		/// <summary>
		/// Unsubscribes all three handlers. SetMessageHandlers subscribes them again.
		/// </summary>
		public void RemoveMessageHandlers()
		{
			CNetwork.GetInstance(NetworkInstance.Velsanix).OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);
			CNetwork.GetInstance(NetworkInstance.Velsanix).OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
			CNetwork.GetInstance(NetworkInstance.Velsanix).OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
		}
		
		public void SetMessageHandlers()
		{
			CNetwork.GetInstance(NetworkInstance.Velsanix).OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);
			CNetwork.GetInstance(NetworkInstance.Velsanix).OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
			CNetwork.GetInstance(NetworkInstance.Velsanix).OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);

			CNetwork.GetInstance(NetworkInstance.Velsanix).OnNewMessage += new CNetwork.OnNewMessageEvent(ProcessMessage);
			CNetwork.GetInstance(NetworkInstance.Velsanix).OnConnectionFail += new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
			CNetwork.GetInstance(NetworkInstance.Velsanix).OnDisconnectError += new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
		}
		
		protected void OnConnectionFail(object sender, NetworkConnectionArgs e)
		{
			// A failure that another subscriber has already solved is not reported to the listener
			// again.
			if( e.IsSolved )
			{
				return;
			}
        
			Listener.OnConnectionFail();
			e.IsSolved = true;
		}

		protected void OnDisconnectError(object sender, NetworkConnectionArgs e)
		{
			if( e.IsSolved )
			{
				return;
			}
        
			Listener.OnDisconnectError();
			e.IsSolved = true;
		}

		protected void ProcessMessage(object sender, NetworkMessageArgs e)
		{
			// Only chat-conference commands are handled here.
			if( e.IsSolved || e.Message.CommandType != CommandConstant.CHAT_CONFERENCE_COMMAND )
			{
				return;
			}
			
			// The event is marked solved before the type is checked, so it stays solved even when
			// no case below matches.
			e.IsSolved = true;
			Message msg = e.Message;
			switch(msg.Type)
			{		
				case ClientConstant.CREATE_CONF_SUCCESS_NEW:
					// Each read moves on through msg.Data, so every case must read its fields in
					// the order they were written. An empty conference ID reports failure instead
					// of success.
					string sConfID1001 = SerializerHelper.ReadString(msg.Data);
					string sTitle1001 = SerializerHelper.ReadString(msg.Data);
					if ( !sConfID1001.Equals(string.Empty) )
					{
						Listener.OnCreateConfSuccess(sConfID1001, sTitle1001);
					}
					else
					{
						Listener.OnCreateConfFail();
					}
					break;
				case ClientConstant.CONF_INVITE_NEW:
					string sConfID1006 = SerializerHelper.ReadString(msg.Data);
					string sTitle1006 = SerializerHelper.ReadString(msg.Data);
					string sFrom = SerializerHelper.ReadString(msg.Data);
					// The fields are read as ID, title, sender, but the listener takes the sender
					// first.
					Listener.OnInviteToConf(sFrom, sConfID1006, sTitle1006);
					break;			
				case ClientConstant.NOTIFY_CONF_STATUS_NEW:
					string sConfID1004 = SerializerHelper.ReadString(msg.Data);
					string sNickin1004 = SerializerHelper.ReadString(msg.Data);
					int nType1004 = SerializerHelper.ReadInt(msg.Data);
					// Type 0 means deny, 1 accept and 2 left; any other value is dropped. The nick
					// and conference ID are passed in the reverse of the order they were read.
					if (nType1004 == 0)
					{
						Listener.OnNotifyOneDenyConf(sNickin1004, sConfID1004);
					}
					else if (nType1004 == 1)
					{
						Listener.OnNotifyOneAcceptConf(sNickin1004, sConfID1004);
					}
					else if (nType1004 == 2)
					{
						Listener.OnNotifyOneLeftConf(sNickin1004, sConfID1004);
					}
					break;
				case ClientConstant.USERLIST_IN_CONF_NEW:
					string sSessiaonID = SerializerHelper.ReadString(msg.Data);
					// The user count is followed by that many names. A count of zero or less gives
					// an empty array.
					int nUser = SerializerHelper.ReadInt(msg.Data);
					List<string> users = new List<string>();
					for(int i = 0; i < nUser; i++)
					{
						users.Add(SerializerHelper.ReadString(msg.Data));
					}
					Listener.OnUserListInConf(sSessiaonID, users.ToArray());
					break;
				case ClientConstant.CONF_CHAT_NEW:
					string confID = SerializerHelper.ReadString(msg.Data);
					
					string text = SerializerHelper.ReadString(msg.Data);
					string sendFrom = SerializerHelper.ReadString(msg.Data);

					// Read order is conference ID, text, from; the call takes from, conference ID, text.
					Listener.OnConfMessageComing(sendFrom, confID, text);
					break;
			}
		}
	}
}
