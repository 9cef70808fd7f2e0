/*
 * Keeps the client's shared state and helpers in one static class. Settings are read and written
 * as values under a per-user registry key that opens on first use and reopens after CloseRegistry.
 * Buddy lists are cached as XML in ".dat" files beside the executable, and their checksums are
 * kept in the registry under names built by GetCacheKey. Saved passwords pass through
 * ProtectedData for the current user. The class also holds scaling helpers that divide by 96,
 * timer-driven LED and notification display, SMS sending on a worker thread, phone calls, and
 * localized string lookup.
 */
#region USING DIRECTIVES

using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Net;
using GDIPlusLib.Notification;
using Microsoft.Win32;
using VelsaNix.Data;
using VelsaNix.Handlers;
using GDIPlusLib.ControlPlus;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Cryptography;

#endregion

namespace VelsaNix.Utilities
{
    internal static class VelsanixUtil //Velsanix static utilities
    {
        #region MEMBERS
        /// <summary>
        /// Shared by every Vibrate call. It is created on the first call, and its own Tick stops it
        /// after turning LED 1 off.
        /// </summary>
        private static System.Windows.Forms.Timer m_Timer = null;
        /// <summary>
        /// Vibrate uses these LEDs only when Count reports at least one.
        /// </summary>
        private static readonly GDIPlusLib.OpenNetCF.Led led = new GDIPlusLib.OpenNetCF.Led();

        private const string REG_KEY = "Velsanix";
        /// <summary>
        /// Backing handle for RegVelsanix. It is null until first use and again after
        /// CloseRegistry.
        /// </summary>
        private static RegistryKey m_regVelsanix = null;

        /// <summary>
        /// While this is null, the next read of BackgroundImage loads the built-in bg resource.
        /// Setting it to null brings that default back.
        /// </summary>
        private static Image m_imgBkground = null;

        private static string m_sInlineAds = null;

        private static System.Windows.Forms.Timer m_TimerNotify = null;

        /// <summary>
        /// The scale helpers divide by 96, so the default 96 by 96 gives factor 1, and 192 by 192
        /// doubles every size.
        /// </summary>
        private static SizeF m_szCurrentScaleDeminsion = new SizeF(96, 96);

        /// <summary>
        /// Read by GetResString. The resource set is named "VelsaNix.Utilities.ResString" in this
        /// assembly.
        /// </summary>
        private static readonly ResourceManager m_ResMngr = new ResourceManager("VelsaNix.Utilities.ResString", typeof(VelsanixUtil).Assembly);
        /// <summary>
        /// One notification is reused by every ShowNotification call. Its caption, soft key and
        /// TitleTime are set only when it is created.
        /// </summary>
        private static NotificationWithSoftKeys ntfNotify = null;

        /// <summary>
        /// Holds only the thread of the latest SendSMS call, since each call replaces it.
        /// </summary>
        private static Thread m_SendSMSThread = null;

        /// <summary>
        /// SendSMS uses this when the OS major version is 5 or higher and treats a return of 0 as
        /// success.
        /// </summary>
        [DllImport("cemapi.dll", EntryPoint = "#48", SetLastError = true)]
        public static extern int SendSMSMessage(String RecipientAddress, String MessageText, Boolean DeliveryReportRequested);

        /// <summary>
        /// Called only by SendMessage_WM2k3, between a successful SmsOpen and the matching
        /// SmsClose.
        /// </summary>
        [DllImport("sms.dll")]
        private static extern int SmsSendMessage(IntPtr smshHandle,
                                                    byte[] psmsaSMSCAddress,
                                                    byte[] psmsaDestinationAddress,
                                                    byte[] pstValidityPeriod,
                                                    String pbData,
                                                    Int32 dwDataSize,
                                                    byte[] pbProviderSpecificData,
                                                    Int32 dwProviderSpecificDataSize,
                                                    Int32 smsdeDataEncoding,
                                                    Int32 dwOptions,
                                                    out Int32 psmsmidMessageID);

        [DllImport("sms.dll")]
        private static extern Int32 SmsOpen([MarshalAs(UnmanagedType.LPWStr)]String ptsMessageProtocol,
                                                    Int32 dwMessageModes,
                                                    out IntPtr psmshHandle,
                                                    ref IntPtr phMessageAvailableEvent);

        [DllImport("sms.dll")]
        private static extern Int32 SmsClose(IntPtr smshHandle);
        #endregion

        #region PROPERTY
        /// <summary>
        /// On first use, CreateSubKey opens the current user's Velsanix key, or creates it if
        /// absent, and the handle stays open. Every setting below reads and writes through this one
        /// handle.
        /// </summary>
        private static RegistryKey RegVelsanix
        {
            get
            {
                if (m_regVelsanix == null)
                {
                    m_regVelsanix = Registry.CurrentUser.CreateSubKey(REG_KEY);
                }
                return m_regVelsanix;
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

        public static string ConnectingServer
        {
            get
            {
                // A missing value reads as an empty string.
                return RegVelsanix.GetValue("ConnectingServer", string.Empty).ToString();
            }
            set
            {
                RegVelsanix.SetValue("ConnectingServer", value);
            }
        }

        public static bool NotificationVibrate
        {
            get
            {
                // The setter stores 0 or 1, and any stored number above 0 reads true. A missing
                // value reads false. A stored value that is not an integer makes the cast throw.
                return ((int)RegVelsanix.GetValue("NotificationVibrate", 0x00) > 0x00);
            }
            set
            {
                RegVelsanix.SetValue("NotificationVibrate", value ? 0x01 : 0x00);
            }
        }
        public static bool NotificationPopup
        {
            get
            {
                // Unlike the other notification flags, a missing value here reads as true, so
                // popups are on by default.
                return ((int)RegVelsanix.GetValue("NotificationPopup", 0x01) > 0x00);
            }
            set
            {
                RegVelsanix.SetValue("NotificationPopup", value ? 0x01 : 0x00);
            }
        }
        public static bool NotificationSound
        {
            get
            {
                return ((int)RegVelsanix.GetValue("NotificationSound", 0x00) > 0x00);
            }
            set
            {
                RegVelsanix.SetValue("NotificationSound", value ? 0x01 : 0x00);
            }
        }

        public static Image BackgroundImage
        {
            get
            {
                // The built-in image is loaded lazily, so a value assigned before the first read
                // is kept.
                if (m_imgBkground == null)
                {
                    m_imgBkground = VelsaNix.Properties.Resources.bg;
                }
                return m_imgBkground;
            }
            set
            {
                m_imgBkground = value;
            }
        }

        public static string InlineAdsText
        {
            get
            {
                return m_sInlineAds;
            }
            set
            {
                m_sInlineAds = value;
            }
        }

        public static string YahooHostUser
        {
            get
            {
                return (string)RegVelsanix.GetValue("YahooHostUser", string.Empty);
            }
            set
            {
                RegVelsanix.SetValue("YahooHostUser", value);
            }
        }
        public static string YahooHostPassword
        {
            get
            {
                // A missing value passes an empty string to UnprotectPassword.
                return UnprotectPassword((string)RegVelsanix.GetValue("YahooHostPassword", string.Empty));
            }
            set
            {
                RegVelsanix.SetValue("YahooHostPassword", ProtectPassword(value));
            }
        }

        public static bool YahooInvisibleChoice
        {
            get
            {
                return ((int)RegVelsanix.GetValue("YahooInvisibleChoice", 0) > 0);
            }
            set
            {
                RegVelsanix.SetValue("YahooInvisibleChoice", value ? 1 : 0);
            }
        }

        public static string CultureProfile
        {
            get
            {
                // Defaults to "en" when nothing is stored.
                return (string)RegVelsanix.GetValue("CultureProfile", "en");
            }
            set
            {
                RegVelsanix.SetValue("CultureProfile", value);
            }
        }
        public static int Language
        {
            get
            {
                // For example, "en" gives 0 and "en-AU" gives 1. Any other stored name, such as
                // "fr" or an empty string, gives 2.
                switch (CultureProfile)
                {
                    case "en":
                        return 0;
                    case "en-AU":
                        return 1;
                    default:
                        return 2;
                }
            }
        }
        public static CultureInfo CurrentCulture
        {
            get
            {
                // Built anew from the registry on every read. For the neutral default "en",
                // CreateSpecificCulture returns a specific culture derived from it.
                return CultureInfo.CreateSpecificCulture(CultureProfile);
            }
        }

        public static string HostUser
        {
            get
            {
                return (string)RegVelsanix.GetValue("HostUser", string.Empty);
            }
            set
            {
                RegVelsanix.SetValue("HostUser", value);
            }
        }
        public static string HostPassword
        {
            get
            {
                return UnprotectPassword((string)RegVelsanix.GetValue("HostPassword", string.Empty));
            }
            set
            {
                RegVelsanix.SetValue("HostPassword", ProtectPassword(value));
            }
        }
        public static bool InvisibleChoice
        {
            get
            {
                // The registry name "InvisibleChoosen" differs from the property name, and stored
                // data is found only under that name.
                return ((int)RegVelsanix.GetValue("InvisibleChoosen", 0) > 0);
            }
            set
            {
                RegVelsanix.SetValue("InvisibleChoosen", value ? 1 : 0);
            }
        }
        public static bool DatingChoice
        {
            get
            {
                // Stored under "DatingChoosen". Any number above 0 reads true.
                return ((int)RegVelsanix.GetValue("DatingChoosen", 0) > 0);
            }
            set
            {
                RegVelsanix.SetValue("DatingChoosen", value ? 1 : 0);
            }
        }

        public static int ColorTheme
        {
            get
            {
                // When nothing is stored, this returns the ARGB integer of
                // ControlPlusData.ColorThemeLightCyan.
                return (int)RegVelsanix.GetValue("ColorTheme", ControlPlusData.ColorThemeLightCyan.ToArgb());
            }
            set
            {
                RegVelsanix.SetValue("ColorTheme", value);
            }
        }

        public static int ColorThemeChoice
        {
            get
            {
                return (int)RegVelsanix.GetValue("ColorThemeChoice", 0);
            }
            set
            {
                RegVelsanix.SetValue("ColorThemeChoice", value);
            }
        }
        public static string CurrentPath
        {
            get
            {
                // Takes the directory of the executing assembly's first module.
                string s = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                // Always ends in a backslash, because the cache code appends file names straight
                // onto it. For example, "\Program Files\App" becomes "\Program Files\App\".
                return s.EndsWith("\\") ? s : (s + "\\");
            }
        }

        public static BuddyViewStyle BuddyListStyle
        {
            get
            {
                int i = (int)RegVelsanix.GetValue("BuddyListStyle", (int)BuddyViewStyle.NameAsTitleStyle);
                // Any stored number other than DefaultStyle reads as NameAsTitleStyle. The setter
                // likewise writes only those two values.
                return (i == (int)BuddyViewStyle.DefaultStyle) ? BuddyViewStyle.DefaultStyle : BuddyViewStyle.NameAsTitleStyle;
            }
            set
            {
                RegVelsanix.SetValue("BuddyListStyle", (value == BuddyViewStyle.DefaultStyle) ? (int)BuddyViewStyle.DefaultStyle : (int)BuddyViewStyle.NameAsTitleStyle);
            }
        }

        public static IPAddress ServerIP
        {
            get
            {
                // Each read builds the three-entry pool again and picks from it, so two reads in a
                // row can return different servers.
                IPAddress[] lstIP = new IPAddress[] { new IPAddress(new Byte[] { 203, 0, 113, 41 }), new IPAddress(new Byte[] { 203, 0, 113, 43 }), new IPAddress(new Byte[] { 203, 0, 113, 239 }) };
                Random r = new Random();//Random number to access servers in the pool; for balance purpose
                // r.Next(100) gives 0 to 99, so % 3 selects index 0 for 34 of those values and
                // index 1 or 2 for 33 each.
                return lstIP[r.Next(100) % 3];
            }
        }
        public static int ServerPort
        {
            get
            {
                // The same port is used whichever address ServerIP returns.
                return 11886;
            }
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Only closes the key if it was opened. Settings read after this call reopen it through
        /// RegVelsanix.
        /// </summary>
        public static void CloseRegistry()
        {
            if (m_regVelsanix != null)
            {
                m_regVelsanix.Close();
                // Clearing the field lets RegVelsanix reopen the key on its next use.
                m_regVelsanix = null;
            }
        }

        //Vibrate profile
        static void m_Timer_Tick(object sender, EventArgs e)
        {
            // Runs once per Vibrate call: it turns LED 1 off and disables the timer so it does not
            // fire again.
            led.SetLedStatus(1, GDIPlusLib.OpenNetCF.Led.LedState.Off);
            m_Timer.Enabled = false;
        }
        public static void Vibrate(int miliseconds)
        {
            // When no LED is reported, the call does nothing and no timer is created.
            if (led.Count > 0)
            {
                led.SetLedStatus(1, GDIPlusLib.OpenNetCF.Led.LedState.On);
                if (m_Timer == null)
                {
                    m_Timer = new System.Windows.Forms.Timer();
                    m_Timer.Tick += new EventHandler(m_Timer_Tick);
                }
                // A call made while the timer is running sets the new interval and re-enables it,
                // so LED 1 stays on until the next tick.
                m_Timer.Interval = miliseconds;
                m_Timer.Enabled = true;
            }
        }

        /// <summary>
        /// timeDuration is in milliseconds. The notification shows at once, and the shared timer
        /// hides it later.
        /// </summary>
        public static void ShowNotification(string sMess, int timeDuration, bool isRule)
        {
            if (ntfNotify == null)
            {
                ntfNotify = new NotificationWithSoftKeys();
                ntfNotify.Caption = GetResString("General_sVelsanix", CurrentCulture);
                ntfNotify.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Dismiss, "OK");
                ntfNotify.TitleTime = true;
            }
            // InitialDuration is in whole seconds by integer division. For example, 3500 gives 3,
            // and anything below 1000 gives 0.
            ntfNotify.InitialDuration = timeDuration / 1000;
            ntfNotify.Text = sMess;
            ntfNotify.Visible = true;
            // The interval is set only when the timer is first created, so every later call hides
            // the notification after the first call's duration.
            if (m_TimerNotify == null)
            {
                m_TimerNotify = new System.Windows.Forms.Timer();
                m_TimerNotify.Interval = timeDuration;
                m_TimerNotify.Tick += new EventHandler(m_TimerNotify_Tick);
            }
            // Re-enabling the timer on each call shows each message for a full tick.
            m_TimerNotify.Enabled = true;
        }

        public static void ShowNotification(string sMess, int timeDuration)
        {
            ShowNotification(sMess, timeDuration, true);
        }

        static void m_TimerNotify_Tick(object sender, EventArgs e)
        {
            m_TimerNotify.Enabled = false;
            // ntfNotify is always created before this timer exists, so it is set whenever the tick
            // runs.
            ntfNotify.Visible = false;
        }

        /// <summary>
        /// The same name serves two stores. With checksum false, the cache code adds ".dat" to make
        /// the file name. With checksum true, it is the registry value holding that list's
        /// checksum.
        /// </summary>
        private static string GetCacheKey(int iSrv, string sNick, bool checksum)
        {
            string sKey = @"BuddyList_";
            // Only 0 selects the Velsanix prefix, and every other value selects Yahoo. For example,
            // (1, "nick", true) gives "BuddyList_Yahoo_nickChecksum".
            sKey += ((iSrv == 0) ? "Velsanix_" : "Yahoo_");
            sKey += (sNick + (checksum ? "Checksum" : ""));
            return sKey;
        }
        /// <summary>
        /// Serializes the list to an XML string, then writes it to CurrentPath plus the cache key
        /// plus ".dat", replacing any earlier file. On any failure in serializing or writing, it
        /// stores -1 as this list's checksum.
        /// </summary>
        public static void CacheFriendList(int iSrv, string sNick, BuddyList lsBuddies)
        {
            XmlWriter writer = null;
            try
            {
                StringBuilder sb = new StringBuilder(); //temporary store the xml content string
                writer = System.Xml.XmlWriter.Create(sb);
                lsBuddies.Serialize(writer); //Stores xml content into the string
                writer.Flush();

                string sCache = sb.ToString();
                string sFileName = CurrentPath + GetCacheKey(iSrv, sNick, false) + ".dat";
                // Written as UTF-16 (Encoding.Unicode), which must match the encoding
                // ReadFriendList uses.
                using (StreamWriter sw = new StreamWriter(sFileName, false, Encoding.Unicode))
                {
                    sw.Write(sCache);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
                // -1 is also what GetBuddyListCheckSum returns when no value is stored, so a
                // failed write reads back the same as having no cache.
                SetBuddyListCheckSum(iSrv, sNick, -1);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Returns null when the file is missing, when it is empty, or when reading or
        /// deserializing fails. Otherwise it returns a new BuddyList filled from the file.
        /// </summary>
        public static BuddyList ReadFriendList(int iSrv, string sNick)
        {
            BuddyList lsBuddies;
            XmlReader reader = null;
            try
            {
                string sXMLContent = string.Empty;
                string sFileName = CurrentPath + GetCacheKey(iSrv, sNick, false) + ".dat";
                if (File.Exists(sFileName))
                {
                    using (StreamReader sr = new StreamReader(sFileName, Encoding.Unicode))
                    {
                        StringBuilder sb = new StringBuilder();
                        while (!sr.EndOfStream)
                        {
                            // Lines are joined without their line breaks, so the XML reader gets
                            // the whole document as one line.
                            sb.Append(sr.ReadLine());
                        }
                        sXMLContent = sb.ToString();
                        sr.Close();
                    }
                }
                // A missing file and an empty file both leave this empty, and both lead to null.
                if (sXMLContent != string.Empty)
                {
                    StringReader sReader = new StringReader(sXMLContent);
                    reader = XmlReader.Create(sReader);
                    lsBuddies = new BuddyList();
                    lsBuddies.Deserialize(reader);
                }
                else
                    lsBuddies = null;
            }
            catch (Exception)
            {
                lsBuddies = null;
                // On any failure this sets the checksums of both host users to -1, whichever list
                // was asked for: HostUser under service 0 and YahooHostUser under IMNetwork.Yahoo.
                SetBuddyListCheckSum(0, HostUser, -1);
                SetBuddyListCheckSum(IMNetwork.Yahoo, YahooHostUser, -1);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return lsBuddies;
        }

        public static int GetBuddyListCheckSum(int iSrv, string sNick)
        {
            // Returns -1 when no checksum is stored for this service and nick. A stored value that
            // is not an integer makes the cast throw.
            return (int)RegVelsanix.GetValue(GetCacheKey(iSrv, sNick, true), -1);
        }
        public static void SetBuddyListCheckSum(int iSrv, string sNick, int checksum)
        {
            // SetBuddyListCheckSum uses the same registry name that GetBuddyListCheckSum reads, so
            // a value set here is returned there.
            RegVelsanix.SetValue(GetCacheKey(iSrv, sNick, true), checksum);
        }

        /// <summary>
        /// Ends each item with the U+FFFF character. For example, ["a", "b"] is stored as "a",
        /// U+FFFF, "b", U+FFFF. An empty list stores an empty string.
        /// </summary>
        public static void CacheStringList(List<string> lst, string sKey)
        {
            string sLst = string.Empty;
            foreach (string s in lst)
            {
                sLst += (s + Char.ConvertFromUtf32(65535));
            }
            RegVelsanix.SetValue(sKey, sLst);
        }

        public static void ReadStringList(List<string> lst, string sKey)
        {
            // The list is cleared first, so a missing or empty value leaves it empty rather than
            // unchanged.
            lst.Clear();
            string sLsts = RegVelsanix.GetValue(sKey, string.Empty).ToString();
            if (string.IsNullOrEmpty(sLsts))
                return;
            // Every item is followed by the separator, so the last one is cut off before the split
            // and no empty string is added at the end. An item that contains U+FFFF itself comes
            // back as two items.
            foreach (string s in sLsts.Substring(0, sLsts.Length - 1).Split(Char.ConvertFromUtf32(65535).ToCharArray()))
            {
                lst.Add(s);
            }
        }
        /// <summary>
        /// Adds the page only when callPage sits directly in a TabControl. Otherwise the call does
        /// nothing.
        /// </summary>
        public static void AddTabPage(TabPage callPage, TabPage addPage)
        {
            if (callPage.Parent != null)
            {
                if (callPage.Parent is TabControl)
                    AddTabPage((TabControl)callPage.Parent, addPage);
            }
        }
        public static void AddTabPage(TabControl tabCtrl, TabPage addPage)
        {
            // The page is scaled by the current factor before it joins the control, so its layout
            // matches the other scaled pages.
            addPage.Scale(GetScaledFactor());
            tabCtrl.TabPages.Add(addPage);
        }

        public static int GetScaledDistance(int dist, bool isVert)
        {
            // The product is computed in float and then truncated. For example, dist 10 with
            // height 120 gives 12.5, which becomes 12, and with 192 it gives 20.
            return (int)((dist * (isVert ? m_szCurrentScaleDeminsion.Height : m_szCurrentScaleDeminsion.Width)) / 96);
        }

        public static SizeF GetScaledSize(SizeF sz)
        {
            return new SizeF(sz.Width * m_szCurrentScaleDeminsion.Width / 96, sz.Height * m_szCurrentScaleDeminsion.Height / 96);
        }

        public static Size GetScaledSize(Size sz)
        {
            // ToSize truncates each side. For example, a width of 15 at 120 gives 18.75, which
            // becomes 18.
            return GetScaledSize(new SizeF(sz.Width, sz.Height)).ToSize();
        }
        public static Size GetScaledSize(int width, int height)
        {
            return GetScaledSize(new SizeF(width, height)).ToSize();
        }

        /// <summary>
        /// Both sides are 1 at the default 96 by 96, and 1.25 at 120 by 120.
        /// </summary>
        public static SizeF GetScaledFactor()
        {
            return new SizeF(m_szCurrentScaleDeminsion.Width / 96, m_szCurrentScaleDeminsion.Height / 96);
        }

        /// <summary>
        /// Sends an SMS message to the specified destination address
        /// using the 2003 SDK, on any Smartphone or Pocket PC Phone
        /// Edition device.
        /// </summary>
        /// <param name="destination">String containing the phone number to send the message to</param>
        /// <param name="message">The message text to send</param>
        /// <returns></returns>
        internal static bool SendMessage_WM2k3(String destination, String message)
        {
            IntPtr smshHandle;
            IntPtr msgHandle = IntPtr.Zero;

            // A result of 0 means the handle opened. On any other result the method returns false
            // without calling SmsClose.
            Int32 result = SmsOpen("Microsoft Text SMS Protocol",
                                    0x2, // Sending mode
                                    out smshHandle,
                                    ref msgHandle);
            if (result == 0)
            {
                byte[] scaDestinationAddress = new byte[516];
                // Only a number starting with "+" gets AddressType.International in the first four
                // bytes. For any other number those bytes stay zero.
                if (destination.StartsWith("+"))
                {
                    BitConverter.GetBytes((int)AddressType.International).CopyTo(scaDestinationAddress, 0);
                }
                // The number is copied as UTF-16 from offset 4. If its bytes do not fit in the
                // rest of the 516-byte buffer, CopyTo throws.
                Encoding.Unicode.GetBytes(destination).CopyTo(scaDestinationAddress, 4);

                int providerSpecificDataSize = 164;
                byte[] providerSpecificData = new byte[providerSpecificDataSize];
                BitConverter.GetBytes(1).CopyTo(providerSpecificData, 4);

                Int32 msgID;
                // The data size counts two bytes for each char of message.
                result = (SmsSendMessage(smshHandle,
                                            null,
                                            scaDestinationAddress,
                                            null,
                                            message,
                                            message.Length * 2,
                                            providerSpecificData,
                                            providerSpecificDataSize,
                                            0,
                                            0,
                                            out msgID));
                // Close the SMS handle. 
                SmsClose(smshHandle);
                // True only when both the open and the send returned 0.
                if (result == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static void SendSMS(object oSMS)
        {
            // The recipient and text come as the thread's argument, a pair of strings.
            string[] sms = (string[])oSMS;
            // The culture is read once here and used for every message box below.
            CultureInfo culture = CurrentCulture;
            // Below major version 5 the sms.dll path is used, and at version 5 or higher the
            // cemapi entry point is used. In both cases a failure shows the error box and a
            // success shows the success box, both from this worker thread.
            if (Environment.OSVersion.Version.Major < 5)
            {
                if (!SendMessage_WM2k3(sms[0], sms[1]))
                {
                    MessageBox.Show(GetResString("General_sErrorSMS", culture), GetResString("General_sError", culture), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return;
                }
                MessageBox.Show(GetResString("General_sSuccessSMS", culture), GetResString("General_sVelsanix", culture), MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            else 
            {
                // Any nonzero return counts as failure.
                if (SendSMSMessage(sms[0], sms[1], false) != 0)
                {
                    MessageBox.Show(GetResString("General_sErrorSMS", culture), GetResString("General_sError", culture), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return;
                }
                MessageBox.Show(GetResString("General_sSuccessSMS", culture), GetResString("General_sVelsanix", culture), MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            
        }

        /// <summary>
        /// The recipient and text are handed to the worker thread as its argument, so each call
        /// sends its own.
        /// </summary>
        public static void SendSMS(string recipient, string sContent)
        {
            // Every call starts its own thread, so several sends can run at once. The field keeps
            // only the newest thread.
            m_SendSMSThread = new Thread(new ParameterizedThreadStart(SendSMS));
            m_SendSMSThread.Start(new string[] { recipient, sContent });
        }

        public static void MakeCall(string sPhoneNum)
        {
            try
            {
                // If the call throws any exception, the user gets the General_sCallFail message
                // box instead.
                Microsoft.WindowsCE.Forms.Phone.MakeCall(sPhoneNum);
            }
            catch (Exception)
            {
                MessageBox.Show(GetResString("General_sCallFail", CurrentCulture), GetResString("General_sError", CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }
        #endregion

        #region GET RESOURCE CONTENT
        public static string GetResString(string sID, CultureInfo culture)
        {
            // An ID with no resource in the set gives null, which the next line turns into an
            // empty string.
            String s = m_ResMngr.GetString(sID, culture);
            s = (s == null) ? string.Empty : s;
            // Each "[nl]" becomes a newline. For example, "A[nl]B" gives "A", then a line break,
            // then "B".
            return s.Replace("[nl]", "\n");
        }
        public static string GetResString(string sID)
        {
            // CurrentCulture is rebuilt from the registry on every call, so a change to
            // CultureProfile applies to the next lookup.
            return GetResString(sID, CurrentCulture);
        }

        #endregion
    }
}
