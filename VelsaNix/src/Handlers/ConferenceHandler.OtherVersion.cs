/*
 * Decodes conference messages from the shared Velsanix network connection and forwards each one as
 * a typed call on the listener. The constructor subscribes ProcessMessage and the two
 * connection-error handlers to that connection. Every subscriber receives the same event
 * arguments, so IsSolved is how one handler claims an event and the others skip it. ProcessMessage
 * reads a message's fields one after another from msg.Data and then calls the matching listener
 * method. Conference message types that the switch does not list are still claimed, and then
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VelsaNix.Networking;
using VelsaNix.Services;
using VelsaNix.Properties;
using VelsaNix.Utilities;

namespace VelsaNix.Handlers
{
	/// <summary>
	/// Singleton that takes CHAT_CONFERENCE_COMMAND messages from the shared Velsanix connection and
	/// passes conference events to Listener. Listener must be set before messages arrive, because
	/// the handlers call it without a null check.
	/// </summary>
	public class ConferenceHandler
	{
		/// <summary>
		/// Created on the first GetInstance call and never reset by this class.
		/// </summary>
		private static ConferenceHandler m_Instance = null;
		private IVelsanixInService m_Listener;

		public static String m_sSessionID;

		public static ConferenceHandler GetInstance()
		{
            if (m_Instance == null)
                m_Instance = new ConferenceHandler();
			return m_Instance;
		}

		public IVelsanixInService Listener
		{
			get { return m_Listener; }
			set { m_Listener = value; }
		}

		/// <summary>
		/// Protected, so outside code goes through GetInstance. Creating the instance already hooks
		/// it to the connection.
		/// </summary>
		protected ConferenceHandler()
		{
            SetMessageHandlers();
		}

		public static string SessionID { get { return m_sSessionID; } }

		public void RemoveMessageHandlers()
		{
			CNetwork netConn = CNetwork.GetInstance(NetworkInstance.Velsanix);
			netConn.OnNewMessage -= ProcessMessage;
			netConn.OnConnectionFail -= OnConnectionFail;
			netConn.OnDisconnectError -= OnDisconnectError;
		}

		/// <summary>
		/// Unsubscribing first keeps one subscription per event even when this runs again after the
		/// constructor, as frmRegister does. Removing a handler that is not attached has no effect.
		/// </summary>
		public void SetMessageHandlers()
		{
			CNetwork netConn = CNetwork.GetInstance(NetworkInstance.Velsanix);
			netConn.OnNewMessage -= ProcessMessage;
			netConn.OnConnectionFail -= OnConnectionFail;
			netConn.OnDisconnectError -= OnDisconnectError;
			netConn.OnNewMessage += new CNetwork.OnNewMessageEvent(ProcessMessage);
			netConn.OnConnectionFail += new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
			netConn.OnDisconnectError += new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
		}

		protected void OnConnectionFail(object sender, NetworkConnectionArgs e)
		{
			// Only the first handler to see an unsolved failure notifies its listener. Setting
			// IsSolved stops other subscribers from reporting the same failure.
			if (!e.IsSolved)
			{
				m_Listener.OnConnectionFail();
				e.IsSolved = true;

				System.Diagnostics.Debug.WriteLine("ConnectionFail in ChatHandler.");
			}
		}

		protected void OnDisconnectError(object sender, NetworkConnectionArgs e)
		{
			if (!e.IsSolved)
			{
				m_Listener.OnDisconnectError();
				e.IsSolved = true;

				System.Diagnostics.Debug.WriteLine("Disconnect Error in ChatHandler.");
			}
		}

		protected void ProcessMessage(object sender, NetworkMessageArgs e)
		{
			// Messages of other command types are left unsolved so that other handlers on the
			// connection can take them.
			if (e.IsSolved || e.Message.CommandType != CommandConstant.CHAT_CONFERENCE_COMMAND)
				return;

			e.IsSolved = true;
			Message msg = e.Message;
			System.Diagnostics.Debug.WriteLine(msg.Type);

			switch (msg.Type)
			{
				case ClientConstant.CREATE_CONF_SUCCESS_NEW:
					{
						string sSessionID, sTitle;
						// Fields come off msg.Data in sequence, so these reads must keep this
						// order: session ID, then title.
						sSessionID = SerializerHelper.ReadString(msg.Data);
						sTitle = SerializerHelper.ReadString(msg.Data);
						// An empty session ID is how creation failure is reported, and the title
						// read above is then ignored.
						if (!sSessionID.Equals(string.Empty))
						{
							m_Listener.OnCreateConfSuccess(sSessionID, sTitle);
						}
						else
							m_Listener.OnCreateConfFail();
					}
					break;
				case ClientConstant.CONF_INVITE_NEW:
					{
						string sSessionID, sTitle, sInviter;
						sSessionID = SerializerHelper.ReadString(msg.Data);
						sTitle = SerializerHelper.ReadString(msg.Data);
						sInviter = SerializerHelper.ReadString(msg.Data);
						m_Listener.OnInviteToConf(sInviter, sSessionID, sTitle);
					}
					break;
				case ClientConstant.NOTIFY_CONF_STATUS_NEW:
					{
						string sSessionID, sNick;
						sSessionID = SerializerHelper.ReadString(msg.Data);
						sNick = SerializerHelper.ReadString(msg.Data);
						int iCommand = SerializerHelper.ReadInt(msg.Data);
						// A value of 0 means denied, 1 means accepted and 2 means left; any other
						// value is read and then ignored.
						if (iCommand == 0)
						{
							m_Listener.OnNotifyOneDenyConf(sNick, sSessionID);
						}
						else if (iCommand == 1)
						{
							m_Listener.OnNotifyOneAcceptConf(sNick, sSessionID);
						}
						else if (iCommand == 2)
							m_Listener.OnNotifyOneLeftConf(sNick, sSessionID);
					}
					break;
				
				case ClientConstant.USERLIST_IN_CONF_NEW:
					{
						string sSessionID;
						sSessionID = SerializerHelper.ReadString(msg.Data);
						// A count is followed by that many names. A count of 0 or less yields an
						// empty array.
						int iCount = SerializerHelper.ReadInt(msg.Data);
						List<string> lsUsers = new List<string>();
						for (int i = 0; i < iCount; i++)
						{
							lsUsers.Add(SerializerHelper.ReadString(msg.Data));
						}
						string[] sUserList = lsUsers.ToArray();
						m_Listener.OnUserListInConf(sSessionID, sUserList);
					}
					break;
				case ClientConstant.CONF_CHAT_NEW:
					{
						string sSessionID, sSender, sMessage;
						sSessionID = SerializerHelper.ReadString(msg.Data);
						sSender = SerializerHelper.ReadString(msg.Data);
						sMessage = SerializerHelper.ReadString(msg.Data);
						m_Listener.OnConfMessageComing(sSender, sSessionID, sMessage);
					}
					break;
			}
		}
	}
}
