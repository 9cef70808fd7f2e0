/*
 * Keeps popup ads in a list that a one-second timer walks. Each popup ad is shown every DelayTime
 * seconds until AppearTime seconds have passed since it arrived. Inline ads are kept in a
 * deduplicated list that is persisted through VelsanixUtil and handed out in rotation. The timer
 * exists only while popup ads are queued: AddPopupAds creates it for the first ad, and the tick
 * disposes it when the last ad expires. BackgroundImage caches a picture in memory and in a PNG
 * file under VelsanixUtil.CurrentPath.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using VelsaNix.Properties;
using System.IO;

namespace VelsaNix.Utilities
{
	/// <summary>
	/// Static store for popup ads, which are shown on a one-second timer, and inline ads, which
	/// rotate and are cached by name through VelsanixUtil.
	/// </summary>
	public class VelsanixAds
	{
        private const string ADS_PIC = "adsPic.png"; 
		private static readonly List<AdsData> m_lsAds = new List<AdsData>();
		private static readonly List<string> m_lsInlineAds = new List<string>();
		private static int m_iPopupAdsIndex = 0;
		private static int m_iInlineAdsIndex = 0;

        private static Image m_imgBk = null;

        /// <summary>
        /// Loaded only once. A saved file is preferred, and a missing or unreadable file falls back
        /// to Resources.bg.
        /// </summary>
        public static Image BackgroundImage
        {
            get
            {
                if (m_imgBk == null)
                {
                    if (File.Exists(VelsanixUtil.CurrentPath + ADS_PIC))
                    {
                        try
                        {
                            // Read into memory so the file stays free for the setter to save over.
                            m_imgBk = new Bitmap(new MemoryStream(File.ReadAllBytes(VelsanixUtil.CurrentPath + ADS_PIC)));
                        }
                        catch (Exception) { m_imgBk = Resources.bg; }
                    }
                    else
                    {
                        m_imgBk = Resources.bg;
                    }
                }
                return m_imgBk;
            }
            set
            {
                // Passing null restores the built-in image in memory only. The saved file stays in
                // place and is loaded again the next time the cache is empty, such as after a
                // restart.
                if (value != null)
                {
                    m_imgBk = value;
                    m_imgBk.Save(VelsanixUtil.CurrentPath + ADS_PIC, ImageFormat.Png);
                }
                else
                {
                    m_imgBk = Resources.bg;
                }
            }
        }
		private static Timer m_timerAds;

		#region Ads
		private static void m_timerAds_Tick(object sender, EventArgs e)
		{
			try
			{
				// Iterates over a copy because expired ads are removed from m_lsAds inside the
				// loop.
				foreach (AdsData ads in m_lsAds.ToArray())
				{
					// Whole seconds since the ad arrived.
					long timediff = (long)(DateTime.Now - ads.ReceivedTime).TotalSeconds;
					// Example with DelayTime 5 and AppearTime 20: the ad shows on ticks where the
					// truncated age is 0, 5, 10, 15 or 20, and it is removed once the age reaches
					// 21.
					if (timediff > ads.AppearTime)
					{
						m_lsAds.Remove(ads);
						// With no ads left, the timer is disposed, and AddPopupAds builds a new
						// one for the next ad.
						if (m_lsAds.Count == 0)
						{
							m_timerAds.Enabled = false;
							m_timerAds.Dispose();
						}
					}
					else if (timediff % ads.DelayTime == 0)
					{
						frmNotification frm = new frmNotification("Velsanix for PPC", ads.Content, ads.AdsImage);
						frm.ShowAds();
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception ends this tick's pass, including a DelayTime of 0 that makes the
				// modulo throw. Later ads in the list then wait for the next tick.
				System.Diagnostics.Debug.WriteLine("ADS ERR: " + ex.Message);
			}
		}

		public static void AddPopupAds(AdsData ads)
		{
			if (m_lsAds.Count == 0)
			{
				m_timerAds = new Timer();
				m_timerAds.Interval = 1000;
				m_timerAds.Tick += new EventHandler(m_timerAds_Tick);
				m_timerAds.Enabled = true;
			}

			m_lsAds.Add(ads);
		}

		public static AdsData GetPopupAds()
		{
			// Advances before reading, so with three ads the first call returns index 1. An empty
			// list throws DivideByZeroException at the modulo.
			m_iPopupAdsIndex++;
			m_iPopupAdsIndex %= m_lsAds.Count;
			return m_lsAds[m_iPopupAdsIndex];
		}

		public static void AddInlineAds(string sAds)
		{
            if (String.IsNullOrEmpty(sAds))
                return;
            
			// Duplicates are skipped, and the whole list is cached again only when something new
			// was added.
			if (!m_lsInlineAds.Contains(sAds))
			{
				m_lsInlineAds.Add(sAds);
                VelsanixUtil.CacheStringList(m_lsInlineAds, @"VelsanixInlineAds");
			}
		}

		public static string GetInlineAds()
		{
			// The cache is read only while the in-memory list is empty.
			if (m_lsInlineAds.Count == 0)
				VelsanixUtil.ReadStringList(m_lsInlineAds, @"VelsanixInlineAds");
			if (m_lsInlineAds.Count > 0)
			{
				// Uses the same advance-then-read rotation as popup ads. Returns an empty string
				// when neither memory nor the cache holds any ads.
				m_iInlineAdsIndex++;
				m_iInlineAdsIndex %= m_lsInlineAds.Count;
				return m_lsInlineAds[m_iInlineAdsIndex];
			}

			return string.Empty;
		}
		#endregion
	}

	#region Class
	public class AdsData
	{
		private int m_iType;
		private string m_sAdsContent;
		private Bitmap m_img;
		private long m_lDelayTime;
		private long m_lAppearTime;
		private readonly DateTime m_tReceived;

		public AdsData(int type, string ads, byte[] image, long delayTime, long appearTime, DateTime received)
		{
			m_iType = type;
			m_sAdsContent = ads;
			// AdsImage stays null for an ad sent with a null or empty byte array.
			if (image != null && image.Length > 0)
			{
				// The stream stays open: the bitmap reads from it for as long as it lives.
				m_img = new Bitmap(new MemoryStream(image));
			}
			else
			{
				m_img = null;
			}
			m_lDelayTime = delayTime;
			m_lAppearTime = appearTime;
			m_tReceived = received;
		}

		public int AdsType
		{
			get { return m_iType; }
			set { m_iType = value; }
		}
		public string Content
		{
			get { return m_sAdsContent; }
			set { m_sAdsContent = value; }
		}
		public Bitmap AdsImage
		{
			get { return m_img; }
			set { m_img = value; }
		}
		public long DelayTime
		{
			get { return m_lDelayTime; }
			set { m_lDelayTime = value; }
		}
		public long AppearTime
		{
			get { return m_lAppearTime; }
			set { m_lAppearTime = value; }
		}
		public DateTime ReceivedTime
		{
			get { return m_tReceived; }
		}
	}
	#endregion
}
