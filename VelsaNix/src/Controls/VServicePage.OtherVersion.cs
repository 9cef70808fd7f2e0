/*
 * Runs a chat-style page singleton that talks to a bot service. The user's text goes out with the
 * current service ID and the last state token, and server callbacks bring back a new token plus
 * messages to show. Only the two callbacks set the token, so SendMessage always sends whatever the
 * latest reply supplied. Closing the page clears the singleton so Instance builds a fresh page
 * next time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VelsaNix.Utilities;
using VelsaNix.Services;

namespace VelsaNix.Controls
{
    public class VServicePage : ChatPage
    {
        private static VServicePage m_Instance;
        private int		m_iServiceID;
        private string  m_sStateID;

        public int ServiceID
		{
			get { return m_iServiceID; }
			set 
			{
                // Chat history is cleared only on a real change, so setting the same ID again
                // keeps the conversation.
                if (m_iServiceID != value)
                {
                    chatBox.ClearContent();
                    m_iServiceID = value;
                }
			}
		}

		#region Constructor & Destructor
        protected VServicePage() : base("")
		{
            mnuMenu.MenuItems.Remove(mnuMenuAddContact);
            mnuMenu.MenuItems.Remove(mnuMenuBuzz);
            mnuMenu.MenuItems.Remove(mnuMenuEmoticons);
			// -1 marks that no service has been chosen yet, so the first assignment of any other
			// ID clears the chat box.
			m_iServiceID = -1;
		}

		/// <summary>
		/// Gets a refernce to the singleton instance.
		/// </summary>
        public static VServicePage Instance
		{
			get
			{
				if (m_Instance == null)
					m_Instance = new VServicePage();

				return m_Instance;
			}
		}

		#endregion Constructor & Destructor

		#region Override Method

		protected override void SendMessage()
		{
            string content = txtChat.Text.Trim();
			if( content != string.Empty )
			{
                // m_sStateID stays null until one of the callbacks below has stored a token.
                VelsanixOutService.SendBotRequestInfo(m_iServiceID, VelsanixUtil.Language, m_sStateID, content);
                chatBox.AddSysMessage(content);
                chatBox.AddSysMessage("--- " + VelsanixUtil.GetResString("General_sPleaseWait", Culture) + " ---");
				txtChat.Text = string.Empty;
            }
			txtChat.Focus();
        }

		protected override void AddFriend()
		{}

		protected override void Buzz()
		{}
        
        #endregion Override Method

        #region IVelsanixPage Implementation

        public override void ClosePage()
		{
            if (Parent is TabControl)
			{
                TabControl tabStrip = (TabControl)Parent;
				int curPage = tabStrip.TabPages.IndexOf(this);
				tabStrip.TabPages.RemoveAt(curPage);
			}
            inpPanel.Dispose();
			base.Dispose();
			// Clearing the singleton after disposal makes the next Instance call build a new page
			// instead of returning the disposed one.
			m_Instance = null;
		}

        public override void UpdateLocale()
		{
            base.UpdateLocale();
            
            Text = (Culture.Name == "en-AU" ? "Dich vu" : Culture.Name == "en-CA" ? "Dịch vụ" : "Service");
		}
		#endregion IVelsanixPage Implementation

        #region VelsanixInService Interface Callback Function

        public void OnVServiceWellcome(object msg, EventArgs e)
		{
			VService service = (VService)msg;
            // The token is stored before any text is shown, so the next SendMessage carries this
            // reply's state. Only element 0 of Messages is shown as the welcome.
            m_sStateID = service.State;
            if (service.Messages != null) // For the welcome message
			{
                chatBox.AddBotWellComeMessage(service.Messages[0]);
			}
        }

        public void OnVServiceMessages(object msg, EventArgs e)
		{
			VService service = (VService)msg;
            // Each reply replaces the token, even when it brings no messages to display.
            m_sStateID = service.State;

            if (service.Messages != null)
			{
                chatBox.AddBotMessages(service.Messages);
            }
        }
        #endregion

    }
}
