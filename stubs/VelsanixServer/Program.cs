// Entry of the Velsanix server stand-in (the chat network's server, which cannot be had; see
// Server.cs). Usage: mono VelsanixServer.exe [port (11886)] [data folder (folder of the exe)]
using System;
using System.IO;
using System.Threading;

namespace VelsanixServer
{
	public class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 11886;
			string folder = args.Length > 1 ? args[1] : Path.GetDirectoryName(typeof(Program).Assembly.Location);
			Server server = new Server(port, folder);
			server.Start();
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
