using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// Every test of the assembly runs one after the other: CNetwork, the handlers and the pages are
// one instance per process.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VelsaNix.Tests.Support
{
    /// <summary>
    /// The server stand-in (stubs/VelsanixServer) as a process on a free loopback port, with a fresh
    /// copy of its data files in a temp folder. Dispose kills it and removes the folder.
    /// </summary>
    public class TestServer : IDisposable
    {
        #region Fields
        private Process m_Process;
        private readonly StringBuilder m_Log = new StringBuilder();
        #endregion

        #region Properties
        public int Port { get; private set; }
        public string DataFolder { get; private set; }

        /// <summary>Console output of the server so far (one line per received message).</summary>
        public string Log
        {
            get { lock (m_Log) return m_Log.ToString(); }
        }

        /// <summary>Folder of VelsanixServer.exe, built beside the test project by its ProjectReference.</summary>
        public static string ExeFolder
        {
            get
            {
                string dir = Path.GetDirectoryName(typeof(TestServer).Assembly.Location);
                // tests/VelsaNix.Tests/bin/Debug/net48 -> stubs/VelsanixServer/bin/Debug/net48
                string root = Path.GetFullPath(Path.Combine(dir, "..", "..", "..", "..", ".."));
                string config = new DirectoryInfo(Path.GetDirectoryName(dir)).Name;
                return Path.Combine(root, "stubs", "VelsanixServer", "bin", config, "net48");
            }
        }
        #endregion

        #region Construction
        public TestServer()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "vxsrv-" + Guid.NewGuid().ToString("N"));
            CopyFolder(ExeFolder, DataFolder);
            Start(FreePort());
            // The program reads ServerIP/ServerPort from its settings each time it connects.
            AppConfig.SetServer("127.0.0.1", Port);
        }

        /// <summary>Starts the server process again on the same port and data (after Stop).</summary>
        public void Start(int port)
        {
            Port = port;
            ProcessStartInfo psi = new ProcessStartInfo("mono",
                "\"" + Path.Combine(DataFolder, "VelsanixServer.exe") + "\" " + port + " \"" + DataFolder + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
            m_Process = new Process();
            m_Process.StartInfo = psi;
            m_Process.OutputDataReceived += OnOutput;
            m_Process.ErrorDataReceived += OnOutput;
            m_Process.Start();
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();

            DateTime end = DateTime.Now.AddSeconds(20);
            while (true)
            {
                try
                {
                    using (TcpClient c = new TcpClient())
                    {
                        c.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    if (DateTime.Now > end || m_Process.HasExited)
                        throw new InvalidOperationException("server stand-in did not start:\n" + Log);
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Ends the server process, so that its connections close as at any end of the server (the
        /// connection-lost job); Start(Port) brings it back.
        /// </summary>
        public void Stop()
        {
            if (m_Process == null) return;
            try
            {
                if (!m_Process.HasExited)
                {
                    m_Process.Kill();
                    m_Process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException) { }
            m_Process.Dispose();
            m_Process = null;
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(DataFolder, true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
        #endregion

        #region Helpers
        /// <summary>Waits until the server log holds the text (e.g. "type=43").</summary>
        public bool WaitForLog(string text, int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (Log.Contains(text)) return true;
                App.Pump(20);
            }
            return Log.Contains(text);
        }

        /// <summary>Text of the accounts file as the server saved it (read again while a save has it empty).</summary>
        public string Accounts
        {
            get
            {
                string text = "";
                for (int i = 0; i < 50 && text.Length == 0; i++)
                {
                    try { text = File.ReadAllText(Path.Combine(DataFolder, "accounts.txt")); }
                    catch (IOException) { }
                    if (text.Length == 0) Thread.Sleep(20);
                }
                return text;
            }
        }

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
                lock (m_Log) m_Log.AppendLine(e.Data);
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from))
                CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }
        #endregion
    }
}
