using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VelsaNix.Controls;
using VelsaNix.Networking;
using VelsaNix.Utilities;

namespace VelsaNix.Tests.Support
{
    /// <summary>
    /// The program as it joins itself: one frmMain per test process (built as Program.Main does,
    /// shown once, reused by every test), with helpers to pump its message loop, drive its pages
    /// through their own controls, and answer the modal boxes it shows.
    /// </summary>
    public static class App
    {
        #region Fields
        private static frmMain m_Main;
        private static System.Windows.Forms.Timer m_ModalTimer;
        private static bool m_InModal;
        private static Thread m_UiThread;
        /// <summary>The done event of the body running on the UI thread, and of the last body that timed out.</summary>
        private static ManualResetEvent m_Running, m_Abandoned;
        private static readonly Queue<Action> m_Work = new Queue<Action>();
        private static readonly AutoResetEvent m_WorkReady = new AutoResetEvent(false);

        /// <summary>"caption|text" of every MessageBox the program showed, in order.</summary>
        public static readonly List<string> Dialogs = new List<string>();

        /// <summary>Exceptions thrown on the UI thread (first chance, also the ones the program catches), for failure messages.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Answers for the next MessageBoxes; when empty, OK or Yes is chosen.</summary>
        public static readonly Queue<DialogResult> Answers = new Queue<DialogResult>();

        /// <summary>Called (once) with any other modal form the program opens (e.g. frmRegister); the form is left open for the callback to drive.</summary>
        public static Action<Form> OnDialog;
        #endregion

        #region Properties
        public static frmMain Main
        {
            get { Start(); return m_Main; }
        }

        /// <summary>The TabManager of the main form (tabMain).</summary>
        public static TabManager Tabs
        {
            get { return Field<TabManager>(Main, "tabMain"); }
        }

        public static bool Connected
        {
            get { return CNetwork.GetInstance(NetworkInstance.Velsanix).IsConnected; }
        }
        #endregion

        #region UI thread
        /// <summary>
        /// Runs a test body on the program's UI thread: one thread for the whole test run, which
        /// made frmMain and pumps its messages (xunit may run each test on another thread, and
        /// Windows Forms handles belong to the thread that made them). Exceptions come back to
        /// the caller.
        /// </summary>
        public static void Run(Action body)
        {
            if (Thread.CurrentThread == m_UiThread)
            {
                body();
                return;
            }
            lock (m_Work)
            {
                if (m_UiThread == null)
                {
                    m_UiThread = new Thread(UiLoop);
                    m_UiThread.IsBackground = true;
                    m_UiThread.SetApartmentState(ApartmentState.STA);
                    m_UiThread.Start();
                }
            }
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            lock (m_Work)
                m_Work.Enqueue(delegate
                {
                    m_Running = done;
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally { m_Running = null; done.Set(); }
                });
            m_WorkReady.Set();
            // A body stuck in a modal loop fails its test instead of hanging the run.
            if (!done.WaitOne(TimeSpan.FromSeconds(120)))
            {
                // The stuck body must not hold the UI thread from the tests after it: from now on the
                // modal timer closes every form it opens.
                string open = string.Join(", ", OpenForms().Where(f => f.Modal).Select(f => f.GetType().Name + " \"" + f.Text + "\""));
                m_Abandoned = done;
                throw new TimeoutException("the test body did not end within 120 s; modal forms open: " + open);
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void UiLoop()
        {
            while (true)
            {
                Action next = null;
                lock (m_Work)
                    if (m_Work.Count > 0) next = m_Work.Dequeue();
                if (next != null)
                    next();
                else
                {
                    // Between tests the program keeps running: timers, Invoke from the network.
                    if (m_Main != null) Application.DoEvents();
                    m_WorkReady.WaitOne(50);
                }
            }
        }
        #endregion

        #region Start / reset
        /// <summary>
        /// Builds and shows the main form the first time (the splash thread closes when it is
        /// shown); later calls bring the program back to a clean login page: logged out, no
        /// dialogs recorded, no answers queued.
        /// </summary>
        public static void Start()
        {
            if (Thread.CurrentThread != m_UiThread)
                throw new InvalidOperationException("use App.Run(() => ...) for a test that drives the program");
            if (m_Main == null)
            {
                AppDomain.CurrentDomain.FirstChanceException += (o, e) =>
                {
                    if (Thread.CurrentThread == m_UiThread)
                        lock (Errors) Errors.Add(e.Exception.GetType().Name + ": " + e.Exception.Message + " @ " + string.Join(" | ", new StackTrace(1, false).ToString().Split('\n').Skip(1).Take(4)));
                };
                m_Main = new frmMain();
                m_Main.Show();
                m_ModalTimer = new System.Windows.Forms.Timer();
                m_ModalTimer.Interval = 100;
                m_ModalTimer.Tick += AnswerModal;
                m_ModalTimer.Enabled = true;
                Pump(200);
            }
        }

        /// <summary>Logs out if logged in and forgets recorded dialogs; use at the start of every test.</summary>
        public static void Reset()
        {
            Start();
            if (Page<VelsanixBuddyPage>() != null)
            {
                try { Logout(); }
                catch (Exception) { }
            }
            if (Connected)
                CNetwork.GetInstance(NetworkInstance.Velsanix).CloseConnection(true);
            if (!WaitFor(() => Page<VelsanixLoginPage>() != null, 3000))
            {
                // After a failed test: what the program does when the connection is lost.
                foreach (TabPage p in Pages<TabPage>())
                {
                    try { ((IVelsanixPage)p).ClosePage(); }
                    catch (Exception) { Tabs.TabPages.Remove(p); }
                }
                VelsanixUtil.AddTabPage(Tabs, VelsanixLoginPage.GetInstance());
            }
            Pump(100);
            // Each test's server numbers its games from 1 again: a caro page an earlier test left in the
            // program's registry (one asked for a denied view, or one a finish shown after its page
            // closed brought back) would stand for a later test's game of the same number.
            VelsanixCaroPage.GetListCaroID().Clear();
            Dialogs.Clear();
            Answers.Clear();
            OnDialog = null;
        }

        /// <summary>Deletes the cached buddy list of the user, so the next login asks for the full list (checksum -1).</summary>
        public static void ClearCache(string user)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(VelsanixUtil).Assembly.Location), "BuddyList_Velsanix_" + user + ".dat");
            if (File.Exists(file)) File.Delete(file);
            VelsanixUtil.SetBuddyListCheckSum(0, user, -1);
        }
        #endregion

        #region Pumping
        /// <summary>Runs the message loop for about ms milliseconds (at least once).</summary>
        public static void Pump(int ms = 0)
        {
            if (Thread.CurrentThread != m_UiThread)
            {
                Thread.Sleep(ms);
                return;
            }
            Stopwatch sw = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (sw.ElapsedMilliseconds < ms);
        }

        /// <summary>Pumps until cond is true or ms pass; returns cond.</summary>
        public static bool WaitFor(Func<bool> cond, int ms = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                if (cond()) return true;
                if (Thread.CurrentThread == m_UiThread) Application.DoEvents();
                Thread.Sleep(10);
            }
            return cond();
        }
        #endregion

        #region Pages
        public static T Page<T>() where T : TabPage
        {
            foreach (TabPage p in Tabs.TabPages)
                if (p is T) return (T)p;
            return null;
        }

        public static List<T> Pages<T>() where T : TabPage
        {
            List<T> list = new List<T>();
            foreach (TabPage p in Tabs.TabPages)
                if (p is T) list.Add((T)p);
            return list;
        }

        public static TabPage Selected
        {
            get { return Tabs.SelectedTab; }
        }
        #endregion

        #region User actions
        /// <summary>
        /// Logs in through the login page as a user does: fills ID and password, sets Invisible,
        /// clicks Log in, and waits for the buddy page (true) or for the login page to come back
        /// with a dialog (false).
        /// </summary>
        public static bool Login(string user, string password, bool invisible = false, int ms = 15000)
        {
            VelsanixLoginPage page = Page<VelsanixLoginPage>();
            Field<Control>(page, "txtVelsanixID").Text = user;
            Field<Control>(page, "txtPassword").Text = password;
            Field<CheckBox>(page, "chkInvisible").Checked = invisible;
            Field<CheckBox>(page, "chkDating").Checked = false;
            int dialogs = Dialogs.Count;
            Click(Field<Control>(page, "btnLogIn"));
            WaitFor(() => Page<VelsanixBuddyPage>() != null || Dialogs.Count > dialogs, ms);
            // The messages that follow LOGIN_OK (lists, services, pages the server opens) settle.
            Pump(800);
            return Page<VelsanixBuddyPage>() != null;
        }

        /// <summary>Menu → Log out on the buddy page (selected first, as the user sees its menu), answering Yes, and waits for the login page.</summary>
        public static void Logout()
        {
            Tabs.SelectedTab = VelsanixBuddyPage.GetInstance();
            Pump();
            Answers.Enqueue(DialogResult.Yes);
            Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuMenuLogOut").PerformClick();
            WaitFor(() => Page<VelsanixLoginPage>() != null && !Connected, 10000);
            Pump(200);
        }

        /// <summary>Raises Click of a control as a tap does.</summary>
        public static void Click(Control c)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
            Pump();
        }

        /// <summary>A private field of the program's object (controls, menus, state); pass a Type for a static field.</summary>
        public static T Field<T>(object o, string name)
        {
            // A Type stands for the class's static fields.
            Type start = o as Type ?? o.GetType();
            object target = o is Type ? null : o;
            for (Type t = start; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>Calls a private method of the program's object.</summary>
        public static object Call(object o, string name, params object[] args)
        {
            Type start = o as Type ?? o.GetType();
            object target = o is Type ? null : o;
            for (Type t = start; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (m != null) return m.Invoke(target, args);
            }
            throw new MissingMethodException(o.GetType().Name, name);
        }
        #endregion

        #region Modal boxes
        /// <summary>
        /// A UI timer keeps ticking inside modal loops: it records and answers every open
        /// MessageBox, and hands any other modal form to OnDialog once (closes it, once its body timed out).
        /// </summary>
        private static void AnswerModal(object sender, EventArgs e)
        {
            if (m_InModal) return;
            m_InModal = true;
            Action<Form> pending = null;
            Form target = null;
            try
            {
                foreach (Form f in new List<Form>(OpenForms()))
                {
                    if (f.IsDisposed || !f.Visible || !f.Modal) continue;
                    if (f.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
                    {
                        string text = Field<string>(f, "msgbox_text");
                        MessageBoxButtons buttons = Field<MessageBoxButtons>(f, "msgbox_buttons");
                        Dialogs.Add(f.Text + "|" + text);
                        DialogResult answer = Answers.Count > 0 ? Answers.Dequeue()
                            : (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel) ? DialogResult.Yes : DialogResult.OK;
                        f.DialogResult = answer;
                        f.Close();
                    }
                    else if (m_Abandoned != null && m_Abandoned == m_Running)
                    {
                        f.DialogResult = DialogResult.Cancel;
                        f.Close();
                    }
                    else if (OnDialog != null && pending == null)
                    {
                        pending = OnDialog;
                        target = f;
                        OnDialog = null;
                    }
                }
            }
            finally
            {
                m_InModal = false;
            }
            // Posted, so it runs in the dialog's own loop and not inside this tick: the timer then
            // ticks again and answers the boxes the dialog opens.
            if (pending != null)
                target.BeginInvoke(pending, target);
        }

        private static IEnumerable<Form> OpenForms()
        {
            List<Form> list = new List<Form>();
            foreach (Form f in Application.OpenForms) list.Add(f);
            return list;
        }
        #endregion
    }
}
