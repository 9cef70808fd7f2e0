/*
 * Static helpers for the client. Settings are kept as values under a lazily opened
 * HKEY_CURRENT_USER\Velsanix registry key, with passwords kept through DPAPI. Sizes are scaled
 * against a 96-dpi base, and buddy lists are cached as XML files in this assembly's folder with a
 * per-account checksum in the registry. Notifications, LED vibration, SMS, calls and localized
 * resource strings are handled here as well. The registry key is shared by every property and
 * stays open until CloseRegistry; the next access then reopens it. A failed cache write or read
 * sets the checksum to -1, the same value GetBuddyListCheckSum returns when none is stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using GDIPlusLib.ControlPlus;
using GDIPlusLib.Notification;
using GDIPlusLib.OpenNetCF;
using Microsoft.Win32;
using VelsaNix.Data;
using VelsaNix.Handlers;
using System.Windows.Forms;
using System.Drawing;
using Timer = System.Windows.Forms.Timer;
namespace VelsaNix.Utilities
{

    /// <summary>
    /// Static, so every piece of state here (registry key, timers, notification, LED) is shared by
    /// the whole process.
    /// </summary>
    static class VelsanixUtil
    {
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that holds every setting and buddy-list checksum below.
        /// </summary>
        private const string REG_KEY = "Velsanix";
        /// <summary>
        /// Opened on first use by RegVelsanix and shared by all readers and writers; CloseRegistry
        /// closes it and resets it to null so the next access opens it again.
        /// </summary>
        private static RegistryKey m_regVelsanix = null;
        /// <summary>
        /// Hides ntfNotify after the duration given to the call that created it, since its interval
        /// is set only at creation.
        /// </summary>
        static Timer m_TimerNotify;
        /// <summary>
        /// One notification object reused by every ShowNotification call; its caption is read from
        /// resources once, when it is created, so a later culture change does not update it.
        /// </summary>
        static NotificationWithSoftKeys ntfNotify = null;

        #region SEND SMS - WM2K3
        /// <summary>
        /// Imported by ordinal; SendSMS treats a nonzero return from it as failure.
        /// </summary>
        [DllImport("cemapi.dll", EntryPoint = "#48", SetLastError = true)]
        private static extern int SendSMSMessage(string RecipientAddress, string MessageText, bool DeliveryReportRequested);

        /// <summary>
        /// Used by SendMessage_WM2k3 on systems whose major version is below 5; that method treats
        /// a return of 0 from SmsOpen and SmsSendMessage as success.
        /// </summary>
        [DllImport("sms.dll")]
        private static extern int SmsSendMessage(
            IntPtr smshHandle,
            byte[] psmsaSMSCAddress,
            byte[] psmsaDestinationAddress,
            byte[] pstValidityPeriod,
            string pbData,
            int dwDataSize,
            byte[] pbProviderSpecificData,
            int dwProviderSpecificDataSize,
            int smsdeDataEncoding,
            int dwOptions,
            out int psmsmidMessageID
        );

        [DllImport("sms.dll")]
        private static extern int SmsOpen(
            string ptsMessageProtocol,
            int dwMessageModes,
            out IntPtr psmshHandle,
            ref IntPtr phMessageAvailableEvent
        );

        [DllImport("sms.dll")]
        private static extern int SmsClose(IntPtr smshHandle);
        #endregion

        #region Registry Data
        /// <summary>
        /// CreateSubKey opens the key or creates it if absent, so reading a setting on a fresh
        /// device yields the default passed to GetValue instead of failing.
        /// </summary>
        private static RegistryKey RegVelsanix
        {
            get
            {
                if (m_regVelsanix == null)
                    m_regVelsanix = Registry.CurrentUser.CreateSubKey(REG_KEY);
                return m_regVelsanix;
            }
        }

        /// <summary>
        /// Current DPI per axis; the 96-dpi default makes every scaling helper return its input
        /// unchanged until a real value is set through CurrentScaleDimension.
        /// </summary>
        private static SizeF m_szCurrentScaleDeminsion = new SizeF(96.0f, 96.0f);
        public static SizeF CurrentScaleDimension
        {
            get
            {
                return m_szCurrentScaleDeminsion;
            }
            set
            {
                m_szCurrentScaleDeminsion = value;
            }
        }

        /// <summary>
        /// Saved passwords are encrypted for the current user and stored as base64. A value that
        /// does not decrypt, such as a password saved in plain text before, reads back as stored
        /// and is encrypted the next time it is saved.
        /// </summary>
        private static string ProtectPassword(string sPassword)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(sPassword), null, DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// Falls back to the stored text when it is not base64 (FormatException) or does not
        /// decrypt for this user (CryptographicException); any other exception propagates to the
        /// caller.
        /// </summary>
        private static string UnprotectPassword(string sStored)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(sStored), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException)
            {
                return sStored;
            }
            catch (CryptographicException)
            {
                return sStored;
            }
        }

        public static string ConnectingServer
        {
            // Uses ToString, so a value of another type reads as its text, while most other string
            // settings here cast and expect a string.
            get { return RegVelsanix.GetValue("ConnectingServer", string.Empty).ToString(); }
            set { RegVelsanix.SetValue("ConnectingServer", value); }
        }

        /// <summary>
        /// Booleans are stored as 1 or 0; any stored integer above zero reads as true.
        /// </summary>
        public static bool NotificationVibrate
        {
            get { return (int)RegVelsanix.GetValue("NotificationVibrate", 0) > 0; }
            set { RegVelsanix.SetValue("NotificationVibrate", value ? 1 : 0); }
        }

        public static bool NotificationPopup
        {
            // Unlike the vibrate and sound settings, popups default to on (1) when nothing is
            // stored.
            get { return (int)RegVelsanix.GetValue("NotificationPopup", 1) > 0; }
            set { RegVelsanix.SetValue("NotificationPopup", value ? 1 : 0); }
        }

        public static bool NotificationSound
        {
            get { return (int)RegVelsanix.GetValue("NotificationSound", 0) > 0; }
            set { RegVelsanix.SetValue("NotificationSound", value ? 1 : 0); }
        }

        private static Image m_imgBkground = null;
        public static Image BackgroundImage
        {
            get
            {
                if (m_imgBkground == null)
                {
                    // Loaded from the embedded resource on first read; assigning null makes the
                    // next read load the resource again.
                    m_imgBkground = VelsaNix.Properties.Resources.bg;
                }
                return m_imgBkground;
            }
            set { m_imgBkground = value; }
        }

        /// <summary>
        /// Kept only in memory: unlike the settings around it, it is not written to the registry
        /// and is null until assigned.
        /// </summary>
        static string m_sInlineAds;
        public static string InlineAdsText
        {
            get { return m_sInlineAds; }
            set { m_sInlineAds = value; }
        }

        public static string YahooHostUser
        {
            get { return (string)RegVelsanix.GetValue("YahooHostUser", string.Empty); }
            set { RegVelsanix.SetValue("YahooHostUser", value); }
        }
        public static string YahooHostPassword
        {
            // Both accessors go through UnprotectPassword and ProtectPassword, so callers see
            // plain text while the registry holds the protected base64 form.
            get { return UnprotectPassword((string)RegVelsanix.GetValue("YahooHostPassword", string.Empty)); }
            set { RegVelsanix.SetValue("YahooHostPassword", ProtectPassword(value)); }
        }
        public static bool YahooInvisibleChoice
        {
            get { return (int)RegVelsanix.GetValue("YahooInvisibleChoice", 0) > 0; }
            set { RegVelsanix.SetValue("YahooInvisibleChoice", value ? 1 : 0); }
        }

        public static string CultureProfile
        {
            get { return (string)RegVelsanix.GetValue("CultureProfile", "en"); }
            set { RegVelsanix.SetValue("CultureProfile", value); }
        }

        public static int Language
        {
            get
            {
                // Maps the profile name to an index: "en" gives 0, "en-AU" gives 1, and any other
                // name, such as "fr", gives 2.
                string sProfile = VelsanixUtil.CultureProfile;
                return sProfile == "en" ? 0 :
                    sProfile == "en-AU" ? 1 : 2;
            }
        }

        public static CultureInfo CurrentCulture
        {
            // Built anew from the registry on each read; CreateSpecificCulture turns a neutral
            // name such as "en" into a specific culture.
            get { return CultureInfo.CreateSpecificCulture(CultureProfile); }
        }

        public static string HostUser
        {
            get { return (string)RegVelsanix.GetValue("HostUser", string.Empty); }
            set { RegVelsanix.SetValue("HostUser", value); }
        }
        public static string HostPassword
        {
            get { return UnprotectPassword((string)RegVelsanix.GetValue("HostPassword", string.Empty)); }
            set { RegVelsanix.SetValue("HostPassword", ProtectPassword(value)); }
        }
        public static bool InvisibleChoice
        {
            // Stored under the value name "InvisibleChoosen"; changing that name would leave
            // earlier stored choices unread.
            get { return (int)RegVelsanix.GetValue("InvisibleChoosen", 0) > 0; }
            set { RegVelsanix.SetValue("InvisibleChoosen", value ? 1 : 0); }
        }
        public static bool DatingChoice
        {
            get { return (int)RegVelsanix.GetValue("DatingChoosen", 0) > 0; }
            set { RegVelsanix.SetValue("DatingChoosen", value ? 1 : 0); }
        }
        public static int ColorTheme
        {
            // Stores a colour as its ARGB integer; with nothing stored it returns
            // ControlPlusData.ColorThemeLightCyan converted by ToArgb.
            get { return (int)RegVelsanix.GetValue("ColorTheme", ControlPlusData.ColorThemeLightCyan.ToArgb()); }
            set { RegVelsanix.SetValue("ColorTheme", value); }
        }
        public static int ColorThemeChoice
        {
            get { return (int)RegVelsanix.GetValue("ColorThemeChoice", 0); }
            set { RegVelsanix.SetValue("ColorThemeChoice", value); }
        }

        public static string CurrentPath
        {
            get
            {
                // GetModules()[0] is the module of this assembly, so the path is the folder that
                // holds it, which is where the buddy-list cache files are written.
                string s = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                // The result always ends with the directory separator (a backslash on the device),
                // so callers can append file names directly; files written by native code (GDI+)
                // land there too.
                return s.EndsWith(Path.DirectorySeparatorChar.ToString()) ? s : s + Path.DirectorySeparatorChar;
            }
        }
        public static BuddyViewStyle BuddyListStyle
        {
            get
            {
                // Any stored value other than the List value reads as Card, so unknown numbers
                // fall back to the card view; the setter only ever writes one of those two values.
                return (int)RegVelsanix.GetValue("BuddyListStyle", (int)BuddyViewStyle.Card) == (int)BuddyViewStyle.List ?
                    BuddyViewStyle.List : BuddyViewStyle.Card;
            }
            set { RegVelsanix.SetValue("BuddyListStyle", (value == BuddyViewStyle.Card) ? (int)BuddyViewStyle.Card : (int)BuddyViewStyle.List); }
        }
        public static System.Net.IPAddress ServerIP
        {
            get
            {
                // The setting ServerIP of App.config, when present, takes the place of the fixed addresses.
                string sIP = System.Configuration.ConfigurationManager.AppSettings["ServerIP"];
                // IPAddress.Parse throws FormatException for a setting that is not a valid
                // address, so a bad config value raises here and does not fall back to the array.
                if (sIP != null) return System.Net.IPAddress.Parse(sIP);
                System.Net.IPAddress[] ips = {
                    new System.Net.IPAddress(new byte[]{ 203, 0, 113, 41}),
                    new System.Net.IPAddress(new byte[]{ 203, 0, 113, 239}),
                    new System.Net.IPAddress(new byte[]{ 203, 0, 113, 14})
                };
                // Without the setting, the third entry of the array is returned.
                return ips[2];
            }
        }
        public static int ServerPort
        {
            // Falls back to port 11886 when the setting is absent; int.Parse throws for a value
            // that is not a number.
            get { string sPort = System.Configuration.ConfigurationManager.AppSettings["ServerPort"]; return (sPort != null) ? int.Parse(sPort) : 11886; }
        }
        #endregion
        #region Common Function
        /// <summary>
        /// Closes the shared key; any property read or written afterwards reopens it through
        /// RegVelsanix, and a second call does nothing because the field is already null.
        /// </summary>
        public static void CloseRegistry()
        {
            if (m_regVelsanix != null)
            {
                m_regVelsanix.Close();
                m_regVelsanix = null;
            }
        }

        public static SizeF MesureString(string sString, Font font)
        {
            SizeF stringSize;
            // Measures against the screen device context got with a zero window handle; the
            // Graphics is disposed before ReleaseDC so the DC is not released while still in use.
            IntPtr hdc = Win32.GetDC(IntPtr.Zero);
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                stringSize = g.MeasureString(sString, font);
            }
            Win32.ReleaseDC(IntPtr.Zero, hdc);
            return stringSize;
        }

        static Timer m_Timer = null;
        /// <summary>
        /// Created once and shared; Vibrate and m_Timer_Tick both drive LED number 1 on it.
        /// </summary>
        static readonly Led led = new Led();
        /// <summary>
        /// Turns the LED off after the requested time and disables the timer, so it fires only once
        /// per Vibrate call.
        /// </summary>
        static void m_Timer_Tick(object sender, EventArgs e)
        {
            led.SetLedStatus(1, Led.LedState.Off);
            m_Timer.Enabled = false;
        }

        /// <summary>
        /// Does nothing when the device reports no LEDs. Otherwise it switches LED 1 on and
        /// restarts the single shared timer; Vibrate(500) turns it off about half a second later.
        /// The timer and its Tick handler are set up only on the first call, so the handler is
        /// never attached twice.
        /// </summary>
        public static void Vibrate(int miliseconds)
        {
            Debug.WriteLine("LED Count = " + led.Count);
            if (led.Count > 0)
            {
                led.SetLedStatus(1, Led.LedState.On);
                if (m_Timer == null)
                {
                    m_Timer = new Timer();
                    m_Timer.Tick += new EventHandler(m_Timer_Tick);
                }
                m_Timer.Interval = miliseconds;
                m_Timer.Enabled = true;
            }
        }

        /// <summary>
        /// timeDuration is in milliseconds for the timer and divided by 1000 for InitialDuration:
        /// 5000 gives 5, and anything under 1000 gives 0. The hide timer's interval is set only
        /// when it is first created, so later calls hide after the first caller's duration.
        /// </summary>
        public static void ShowNotification(string sMess, int timeDuration, bool isRule)
        {
            if (ntfNotify == null)
            {
                ntfNotify = new NotificationWithSoftKeys();
                ntfNotify.Caption = GetResString("General_sVelsanix", CurrentCulture);
                ntfNotify.LeftSoftKey = new NotificationSoftKey(SoftKeyType.LeftSoftKey, "OK");
                ntfNotify.TitleTime = true;
            }
            ntfNotify.InitialDuration = timeDuration / 1000;
            ntfNotify.Text = sMess;
            ntfNotify.Visible = true;
            if (m_TimerNotify == null)
            {
                m_TimerNotify = new Timer();
                m_TimerNotify.Interval = timeDuration;
                m_TimerNotify.Tick += new EventHandler(m_TimerNotify_Tick);
            }
            m_TimerNotify.Enabled = true;
        }
        /// <summary>
        /// Same as the three-argument form with isRule set to true.
        /// </summary>
        public static void ShowNotification(string sMess, int timeDuration)
        {
            ShowNotification(sMess, timeDuration, true);
        }

        /// <summary>
        /// Runs once per show: it stops its own timer and hides the shared notification.
        /// </summary>
        static void m_TimerNotify_Tick(object sender, EventArgs e)
        {
            m_TimerNotify.Enabled = false;
            ntfNotify.Visible = false;
        }

        private static string GetCacheKey(int iSrv, string sNick, bool checksum)
        {
            string sKey = "BuddyList_";
            // Server 0 is Velsanix and every other value is Yahoo. For example, (1, "bob", true)
            // gives "BuddyList_Yahoo_bobChecksum".
            sKey += (iSrv == 0) ? "Velsanix_" : "Yahoo_";
            sKey = sKey + sNick + (checksum ? "Checksum" : "");
            return sKey;
        }
        /// <summary>
        /// Serializes the list to XML in memory, then overwrites CurrentPath +
        /// "BuddyList_Velsanix_&lt;nick&gt;.dat" (or "_Yahoo_") as UTF-16. Any failure, including a
        /// null lsBuddies or an unwritable file, is caught and resets that account's stored
        /// checksum to -1.
        /// </summary>
        public static void CacheFriendList(int iSrv, string sNick, BuddyList lsBuddies)
        {
            XmlWriter textWriter = null;
            try
            {
                StringBuilder sb = new StringBuilder(); ;
                textWriter = XmlWriter.Create(sb);
                lsBuddies.Serialize(textWriter);
                // Needed before reading the StringBuilder, because the XmlWriter buffers its
                // output and the text would otherwise be incomplete.
                textWriter.Flush();
                string sData = sb.ToString();
                string sFilePath = CurrentPath + GetCacheKey(iSrv, sNick, false) + ".dat";
                using (StreamWriter sw = new StreamWriter(sFilePath, false, Encoding.Unicode))
                {
                    sw.Write(sData);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (System.Exception)
            {
                SetBuddyListCheckSum(iSrv, sNick, -1);
                System.Diagnostics.Debug.WriteLine("Cache Buddy data is fail!");
            }
            finally
            {
                if (textWriter != null)
                {
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// Returns null when the cache file is missing or empty or cannot be parsed. Lines are
        /// joined without their line breaks before parsing.
        /// </summary>
        public static BuddyList ReadFriendList(int iSrv, string sNick)
        {
            BuddyList lsBuddies;
            XmlReader textReader = null;
            try
            {
                string sCachedData = string.Empty;
                string sFilePath = CurrentPath + GetCacheKey(iSrv, sNick, false) + ".dat";
                if (File.Exists(sFilePath))
                {
                    using (StreamReader sr = new StreamReader(sFilePath, Encoding.Unicode))
                    {
                        StringBuilder sb = new StringBuilder();
                        while (!sr.EndOfStream)
                        {
                            sb.Append(sr.ReadLine());
                        }
                        sCachedData = sb.ToString();
                        sr.Close();
                    }
                }
                if (sCachedData != string.Empty)
                {
                    StringReader sr = new StringReader(sCachedData);
                    textReader = XmlReader.Create(sr);
                    lsBuddies = new BuddyList();
                    lsBuddies.Deserialize(textReader);
                }
                else lsBuddies = null;
            }
            catch (System.Exception)
            {
                // On any read or parse failure both checksums, server 0 for HostUser and
                // IMNetwork.Yahoo for YahooHostUser, are reset to -1, whichever server was asked
                // for.
                lsBuddies = null;
                SetBuddyListCheckSum(0, HostUser, -1);
                SetBuddyListCheckSum(IMNetwork.Yahoo, YahooHostUser, -1);
            }
            finally
            {
                if (textReader != null) textReader.Close();
            }
            return lsBuddies;
        }

        /// <summary>
        /// Returns -1 when no checksum is stored for that server and nick, the same value the cache
        /// methods write on failure.
        /// </summary>
        public static int GetBuddyListCheckSum(int iSrv, string sNick)
        {
            return (int)RegVelsanix.GetValue(GetCacheKey(iSrv, sNick, true), -1);
        }
        public static void SetBuddyListCheckSum(int iSrv, string sNick, int checksum)
        {
            RegVelsanix.SetValue(GetCacheKey(iSrv, sNick, true), checksum);
        }
        /// <summary>
        /// Each item is followed by the character '\xFFFF', so ["a", "b"] is stored as
        /// "a\xFFFFb\xFFFF" and an empty list as an empty string. An item that itself contains
        /// '\xFFFF' comes back split into several items.
        /// </summary>
        public static void CacheStringList(List<string> lst, string sKey)
        {
            string sBuffer = string.Empty;
            foreach (string item in lst)
            {
                sBuffer += item + '\xFFFF';
            }
            RegVelsanix.SetValue(sKey, sBuffer);
        }
        /// <summary>
        /// Replaces the caller's list contents. With the example above, cutting the last character
        /// leaves "a\xFFFFb", which splits back into "a" and "b"; a missing or empty value leaves
        /// the list empty.
        /// </summary>
        public static void ReadStringList(List<string> lst, string sKey)
        {
            lst.Clear();
            string data = RegVelsanix.GetValue(sKey, string.Empty).ToString();
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            // The trailing separator is cut off before the split, so it yields no extra empty
            // string as the last element.
            foreach (string item in data.Substring(0, data.Length - 1).Split('\xFFFF'))
            {
                lst.Add(item);
            }
        }

        /// <summary>
        /// Does nothing unless callPage sits directly in a TabControl.
        /// </summary>
        public static void AddTabPage(TabPage callPage, TabPage addPage)
        {
            if (callPage.Parent != null && callPage.Parent is TabControl)
                AddTabPage((TabControl)callPage.Parent, addPage);
        }
        /// <summary>
        /// Scales the page by GetScaledFactor before adding it; at the default 96 dpi the factor is
        /// 1 and nothing changes.
        /// </summary>
        public static void AddTabPage(TabControl tabCtrl, TabPage addPage)
        {
            addPage.Scale(GetScaledFactor());
            tabCtrl.TabPages.Add(addPage);
        }

        /// <summary>
        /// Scales a horizontal distance, e.g. an icon width.
        /// </summary>
        public static int GetScaledDistance(int dist)
        {
            return GetScaledDistance(dist, false);
        }

        /// <summary>
        /// Multiplies by the DPI along one axis, divides by 96 and truncates toward zero: 16 at 192
        /// dpi gives 32, and 16 at 131 dpi gives 21.83, cut to 21.
        /// </summary>
        public static int GetScaledDistance(int dist, bool isVert)
        {
            return (int)(dist * (isVert ? VelsanixUtil.m_szCurrentScaleDeminsion.Height : VelsanixUtil.m_szCurrentScaleDeminsion.Width) / 96.0f);
        }
        /// <summary>
        /// Keeps fractions; the Size overloads below call it and truncate through ToSize, so (10,
        /// 10) gives (15, 15) at 144 dpi and (13, 13) at 130 dpi.
        /// </summary>
        public static SizeF GetScaledSize(SizeF sz)
        {
            return new SizeF(
                (sz.Width * VelsanixUtil.m_szCurrentScaleDeminsion.Width / 96.0f),
                (sz.Height * VelsanixUtil.m_szCurrentScaleDeminsion.Height / 96.0f)
            );
        }
        public static Size GetScaledSize(Size sz)
        {
            return GetScaledSize(new SizeF(sz.Width, sz.Height)).ToSize();
        }
        public static Size GetScaledSize(int width, int height)
        {
            return GetScaledSize(new SizeF(width, height)).ToSize();
        }
        /// <summary>
        /// Ratio of the current DPI to 96 per axis, e.g. (2, 2) at 192 dpi.
        /// </summary>
        public static SizeF GetScaledFactor()
        {
            return new SizeF(VelsanixUtil.m_szCurrentScaleDeminsion.Width / 96.0f, VelsanixUtil.m_szCurrentScaleDeminsion.Height / 96.0f);
        }

        /// <summary>
        /// Returns true only when SmsOpen and SmsSendMessage both return 0. The handle is closed
        /// after a send attempt whatever its result; when SmsOpen fails nothing is opened and the
        /// method returns false.
        /// </summary>
        internal static bool SendMessage_WM2k3(string destination, string message)
        {
            IntPtr handle = IntPtr.Zero;
            IntPtr messageEvent = IntPtr.Zero;

            if (SmsOpen("Microsoft Text SMS Protocol", 2, out handle, ref messageEvent) == 0)
            {
                byte[] dest = new byte[516];

                // The address type is written into the first four bytes only for numbers starting
                // with "+"; otherwise they stay zero.
                if (destination.StartsWith("+"))
                {
                    BitConverter.GetBytes((int)AddressType.International).CopyTo(dest, 0);
                }

                // The destination is copied as UTF-16 from byte 4 on; a number too long for the
                // rest of the buffer makes CopyTo throw.
                Encoding.Unicode.GetBytes(destination).CopyTo(dest, 4);

                int providerSpecificDataSize = 0xa4;

                byte[] providerSpecificData = new byte[providerSpecificDataSize];

                // Only the int 1 at offset 4 is set; every other byte of the block stays zero.
                BitConverter.GetBytes(1).CopyTo(providerSpecificData, 4);


                int messageId;

                // The data size is the byte count of the UTF-16 text, two bytes per char, so "Hi"
                // gives 4.
                int result = SmsSendMessage(handle, null, dest, null, message, message.Length * 2, providerSpecificData, providerSpecificDataSize, 0, 0, out messageId);
                SmsClose(handle);
                if (result == 0)
                {
                    return true;
                }
            }

            return false;
        }

        static Thread m_SendSMSThread = null;
        /// <summary>
        /// The recipient and text come as the thread's argument, a pair of strings.
        /// </summary>
        private static void SendSMS(object oSMS)
        {
            // The culture is read once so the title and text of whichever message box appears use
            // the same language.
            string[] sms = (string[])oSMS;
            CultureInfo culture = CurrentCulture;
            // A major version below 5 uses the sms.dll route, whose helper returns true on
            // success; otherwise the cemapi import is used, where 0 means success. Either way a
            // message box reports the result from this worker thread.
            if (Environment.OSVersion.Version.Major < 5)
            {
                if (!SendMessage_WM2k3(sms[0], sms[1]))
                {
                    MessageBox.Show(GetResString("General_sErrorSMS", culture),
                        GetResString("General_sError", culture),
                        MessageBoxButtons.OK, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1);
                }
                else
                {
                    MessageBox.Show(GetResString("General_sSuccessSMS", culture),
                        GetResString("General_sVelsanix", culture),
                        MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                }
            }
            else
            {
                if (SendSMSMessage(sms[0], sms[1], false) != 0)
                {
                    MessageBox.Show(GetResString("General_sErrorSMS", culture),
                        GetResString("General_sError", culture),
                        MessageBoxButtons.OK, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1);
                }
                else
                {
                    MessageBox.Show(GetResString("General_sSuccessSMS", culture),
                        GetResString("General_sVelsanix", culture),
                        MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                }
            }
        }

        /// <summary>
        /// Sending runs on a new thread so the UI is not blocked. Recipient and text are handed
        /// to that thread as its argument, so each call sends its own.
        /// </summary>
        public static void SendSMS(string recipient, string sContent)
        {
            // Each call starts a new thread; the field keeps only the most recent one, and earlier
            // sends keep running on their own threads.
            m_SendSMSThread = new Thread(new ParameterizedThreadStart(SendSMS));
            m_SendSMSThread.Start(new string[] { recipient, sContent });
        }

        /// <summary>
        /// Any exception from the dial attempt is caught and reported in a message box, so the
        /// caller never sees it.
        /// </summary>
        public static void MakeCall(string sPhoneNum)
        {
            try
            {
                Phone.MakeCall(sPhoneNum);
            }
            catch (System.Exception)
            {
                MessageBox.Show(GetResString("General_sCallFail", CurrentCulture),
                    GetResString("General_sError", CurrentCulture),
                    MessageBoxButtons.OK, MessageBoxIcon.Stop,
                    MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Looks up strings in the embedded VelsaNix.Utilities.ResString resources; a culture
        /// without its own entry falls back to the neutral resources, as ResourceManager does.
        /// </summary>
        private static readonly ResourceManager m_ResMngr = new ResourceManager("VelsaNix.Utilities.ResString", typeof(VelsanixUtil).Assembly);
        /// <summary>
        /// A missing ID is logged and gives an empty string instead of null. "[nl]" markers become
        /// line breaks, so "One[nl]Two" returns "One\nTwo".
        /// </summary>
        public static string GetResString(string sID, CultureInfo culture)
        {
            string sRes = m_ResMngr.GetString(sID, culture);
            if (sRes == null)
            {
                Debug.WriteLine("[RESOURCE ERROR]\nName = " + sID + "\nCulture = " + culture.Name);
                sRes = string.Empty;
            }
            return sRes.Replace("[nl]", "\n");
        }
        /// <summary>
        /// Uses CurrentCulture, which reads the CultureProfile setting from the registry on every
        /// call.
        /// </summary>
        public static string GetResString(string sID)
        {
            return GetResString(sID, CurrentCulture);
        }
        #endregion
    }
}
