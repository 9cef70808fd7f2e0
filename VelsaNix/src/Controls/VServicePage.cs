/*
 * Provides one shared chat tab for talking to a service bot. User text goes out through
 * VelsanixOutService.SendBotRequestInfo with the current ServiceID, the language and the last
 * state string. The bot's replies come back through the two public handlers, which store the
 * returned State before showing any messages. That state threads the conversation: each reply
 * overwrites it and the next send passes it back, so a send made before any reply passes null.
 * Changing ServiceID clears the chat, and ClosePage detaches and disposes the tab and drops the
 * shared instance, so the next Instance access builds a fresh page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using VelsaNix.Data;
using VelsaNix.Properties;
using VelsaNix.Services;
using VelsaNix.Utilities;

namespace VelsaNix.Controls
{
    public class VServicePage : ChatPage
    {
        /// <summary>
        /// Shared page returned by Instance; ClosePage sets it back to null so that Instance
        /// creates a new page after the old one is closed and disposed.
        /// </summary>
        static VServicePage m_Instance;
        
        private int m_iServiceID;
        public int ServiceID
        {
            get
            {
                return this.m_iServiceID;
            }
            set
            {
                // Setting the current ID again does nothing, so the chat history survives
                // re-selecting the same service; only a real change clears it, and the clear runs
                // before the field is updated.
                if (this.m_iServiceID != value)
                {
                    // Clear content if service-ID is changed
                    this.chatBox.ClearContent();
                    this.m_iServiceID = value;
                }
            }
        }
        /// <summary>
        /// Conversation state from the bot's most recent reply, sent back with every request; it is
        /// null until the first welcome or message reply arrives.
        /// </summary>
        private string m_sStateID;

        /// <summary>
        /// The base page gets an empty title; the add-contact, buzz and emoticon menu items are
        /// removed because this page's AddFriend and Buzz do nothing.
        /// </summary>
        protected VServicePage()
            : base("")
        {
            // Remove unused items                
            this.mnuMenu.MenuItems.Remove(this.mnuMenuAddContact);
            this.mnuMenu.MenuItems.Remove(this.mnuMenuBuzz);
            this.mnuMenu.MenuItems.Remove(this.mnuMenuEmoticons);
            
            
            // Starting at -1 means the first assignment of any other ID counts as a change and
            // clears the chat box.
            this.m_iServiceID = -1;
        }

        /// <summary>
        /// Lazily creates the page on first access and returns that same object until ClosePage
        /// resets the field.
        /// </summary>
        public static VServicePage Instance
        {
            get
            {
                if (VServicePage.m_Instance == null)
                {
                    VServicePage.m_Instance = new VServicePage();
                }
                return VServicePage.m_Instance;
            }
        }

        protected override void SendMessage()
        {
            string content = this.txtChat.Text.Trim();
            // The text was trimmed, so whitespace-only input counts as empty: focus goes back to
            // the box and nothing is sent.
            if (content == string.Empty)
            {
                this.txtChat.Focus();
                return;
            }
            
            VelsanixOutService.SendBotRequestInfo(m_iServiceID, VelsanixUtil.Language,
                this.m_sStateID, content);
            
            // The user's own text is echoed as a system message, then a localized please-wait line
            // is added until the bot's reply is shown by OnVServiceMessages.
            this.chatBox.AddSysMessage(content);
            this.chatBox.AddSysMessage("--- " +
                VelsanixUtil.GetResString("General_sPleaseWait", this.Culture) + " ---");
            this.txtChat.Text = string.Empty;
            this.txtChat.Focus();
        }
        #region Abstract

        protected override void AddFriend()
        {
            // Not supported
        }
        protected override void Buzz()
        {
            // Not supported
        }
        public override void ClosePage()
        {
            if (this.Parent is TabControl)
            {
                // Remove this tab from its parent tab control
                TabControl tabControl = ((TabControl)this.Parent);
                int iIndex = tabControl.TabPages.IndexOf(this);
                tabControl.TabPages.RemoveAt(iIndex);
            }
            this.inpPanel.Dispose();
            base.Dispose();
            // Clearing the static reference after disposal makes the next Instance call build a
            // new page instead of returning the disposed one.
            m_Instance = null;
        }
        public override void UpdateLocale()
        {
            base.UpdateLocale();

            // The title is chosen by exact culture name: two specific names get their own strings,
            // and every other culture gets "Service".
            this.Text = (this.Culture.Name == "en-AU") ? "Dich vu" :
                ((this.Culture.Name == "en-CA") ? "Dịch vụ" : "Service");
        }

        #endregion

        #region Public Handler

        /// <summary>
        /// Accept information to be shown at the Well come message.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="e"></param>
        public void OnVServiceWellcome(object msg, EventArgs e)
        {            
            // msg must be a VService; any other type makes this cast throw InvalidCastException.
            VService reply = (VService)msg;            
            // The state is stored even when the reply carries no messages.
            this.m_sStateID = reply.State;            

            if (reply.Messages != null)
            {
                // If the message is not null then, the first always is wellcome message.
                string welcomeMessage = reply.Messages[0];
                // Only the first entry is shown as the welcome text; any further entries are not
                // displayed by this handler.
                this.chatBox.AddBotWellComeMessage(welcomeMessage);            
            }                
        }       
        /// <summary>
        /// Accept replied information sent back from VelsanixChat bot.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="e"></param>
        public void OnVServiceMessages(object msg, EventArgs e)
        {
            VService reply = (VService)msg;            
            this.m_sStateID = reply.State;
            
            if (reply.Messages != null)
            {
                // All entries are handed to the chat box in a single call.
                this.chatBox.AddBotMessages(reply.Messages);                
            }
        }

        #endregion        
    }
}
