// Stand-in for the Windows Mobile Connection Manager wrapper (GDIPlusLib.ConManager), which lists
// the network destinations (GPRS, Wi-Fi...) and opens one before a socket connects. On the
// desktop each network interface that is up is a destination, and connecting to one succeeds when
// that interface is still up.
using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace GDIPlusLib.ConManager
{
	public enum ConnectionStatus
	{
		Connected = 0x10,
		Disconnected = 0x20
	}

	public enum ConnectionMode
	{
		Foreground = 0,
		ExclusiveSynchronous = 1
	}

	public class DestinationInfo
	{
		public Guid guid;

		public DestinationInfo(Guid guid)
		{
			this.guid = guid;
		}
	}

	public class DestinationInfoCollection : IEnumerable
	{
		private readonly ArrayList m_Items = new ArrayList();

		internal void Add(DestinationInfo info)
		{
			m_Items.Add(info);
		}

		public IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
	}

	public class ConnectionManager
	{
		private ConnectionStatus m_Status = ConnectionStatus.Disconnected;

		public ConnectionStatus Status
		{
			get { return m_Status; }
		}

		/// <summary>
		/// One destination per network interface that is up.
		/// </summary>
		public DestinationInfoCollection EnumDestinations()
		{
			DestinationInfoCollection result = new DestinationInfoCollection();
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (ni.OperationalStatus == OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					result.Add(new DestinationInfo(GuidOf(ni)));
			}
			return result;
		}

		/// <summary>
		/// Connects to a destination: Connected when its interface is still there and up.
		/// </summary>
		public void Connect(Guid destination, bool exclusive, ConnectionMode mode)
		{
			m_Status = ConnectionStatus.Disconnected;
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (GuidOf(ni) == destination &&
					(ni.OperationalStatus == OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback))
				{
					m_Status = ConnectionStatus.Connected;
					return;
				}
			}
		}

		private static Guid GuidOf(NetworkInterface ni)
		{
			Guid id;
			if (Guid.TryParse(ni.Id, out id)) return id;
			using (MD5 md5 = MD5.Create())
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(ni.Id)));
		}
	}
}
