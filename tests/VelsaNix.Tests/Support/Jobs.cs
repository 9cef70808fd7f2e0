using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
using VelsaNix.Controls;
using VelsaNix.Data;
using VelsaNix.Utilities;
using Xunit;
using Message = VelsaNix.Networking.Message;

namespace VelsaNix.Tests.Support
{
    /// <summary>
    /// What the job tests share (import with `using static`): a run against a fresh server, the
    /// program's resource texts, and a frame a peer must get.
    /// </summary>
    public static class Jobs
    {
        /// <summary>
        /// Runs the body on the program's UI thread against a fresh server; the program is at its
        /// login page before and after, also when the body fails.
        /// </summary>
        public static void Run(Action<TestServer> body)
        {
            App.Run(() =>
            {
                using (TestServer server = new TestServer())
                {
                    App.Reset();
                    try
                    {
                        body(server);
                    }
                    catch
                    {
                        // Back to the login page for the next test; the body's failure is the one reported.
                        try { App.Reset(); }
                        catch (Exception) { }
                        throw;
                    }
                    App.Reset();
                }
            });
        }

        public static string Res(string key)
        {
            return VelsanixUtil.GetResString(key);
        }

        /// <summary>Text of a page's chat box (chat, Yahoo chat, VService), its wrapped rows joined again, a picture as "[img]".</summary>
        public static string ChatText(Control page)
        {
            StringBuilder sb = new StringBuilder();
            foreach (List<ChatBoxPlus.Run> row in App.Field<ChatBoxPlus>(page, "chatBox").Rows)
                foreach (ChatBoxPlus.Run run in row)
                    sb.Append(run.Image != null ? "[img]" : run.Text);
            return sb.ToString();
        }

        /// <summary>Rows of a buddy list as shown: "[group]" or "nick:status:status text".</summary>
        public static List<string> Rows(ListBoxPlus list)
        {
            List<string> rows = new List<string>();
            foreach (SmartListItem item in list.Items)
            {
                if (item is Group) rows.Add("[" + ((Group)item).Name + "]");
                else
                {
                    Buddy b = (Buddy)item;
                    rows.Add(b.Nick + ":" + (int)b.Status + ":" + b.StatusString);
                }
            }
            return rows;
        }

        /// <summary>The first frame of that kind the peer gets; fails with the server's log when none comes.</summary>
        public static Message Got(Peer peer, int type, int cmd, TestServer server)
        {
            Message m = peer.Expect(type, cmd);
            Assert.True(m != null, "no (" + type + "," + cmd + ") for " + peer.User + "\n" + server.Log);
            return m;
        }
    }
}
