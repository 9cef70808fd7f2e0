// Entry of the Velsanix server stand-in (the chat network's server, which cannot be had; see
// Server.cs). Usage: mono VelsanixServer.exe [port (11886)] [data folder (folder of the exe)]
// The line "quit" on its input (or Ctrl+C in a terminal) stops it and resets every connection.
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
			Console.CancelKeyPress += delegate { server.Stop(); };
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
				{
					server.Stop();
					return;
				}
			}
			// No input (started in the background): runs until killed.
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
