/*
 * Interprets a binary command stream from the server that builds and drives server-defined pages
 * in the tab UI. RunCodeBlockExecute reads an int command id from the message stream, then reads
 * that command's operands in a fixed order and acts on the shared static TabParent or on custom
 * pages looked up by web ID. It repeats until an exit command or a validation failure returns.
 * Some commands pack page values into a new payload and send it back to the server. Menu items
 * keep a nested command block as raw bytes in their Tag, and clicking one replays that block
 * through the same interpreter.
 */
using System;
using System.Collections.Generic;
using VelsaNix.Networking;
using VelsaNix.Utilities;
using VelsaNix.Data;
using VelsaNix.Services;
using System.IO;

namespace VelsaNix.Controls
{
    /// <summary>
    /// Static interpreter for server command blocks; it has no instance state, and every member
    /// works through the static TabParent and the page lookups on VelsanixCustomPage.
    /// </summary>
    class CodeExecute
    {
        /// <summary>
        /// Shared tab host used by most commands (dialogs, adding and removing pages, menus,
        /// friends); it must be assigned before any block runs, since the cases call it without a
        /// null check.
        /// </summary>
        public static TabManager TabParent { get => m_tabParent; set => m_tabParent = value; }

        /*
         * PARAMETERS TYPE:
         */
        public const byte INTEGER_PARAMETERS = 0;
        /// <summary>
        /// Parameter type tags read before each parameter in the upload and send commands; the
        /// spelling of this name is used as is by those cases.
        /// </summary>
        public const byte STRING_PARAMENTERS = 1;
        public const byte BOOLEAN_PARAMETERS = 2;

        /*
         * COMPONENT VALUE TYPE
         */
        public const byte VALUE_IS_CONSTANT = 0;
        /// <summary>
        /// Value source tag that follows the parameter type: 0 means the value is inline in the
        /// stream, 1 means the stream holds a web ID, a component ID and a notification flag, and
        /// the value is taken from that page control.
        /// </summary>
        public const byte VALUE_GET_FROM_COMPONENTS = 1;

        /*
         * COMMAND ID
         */
        public const int CMD_CLOSE_TAB = 0;
        /// <summary>
        /// Command ids compared against the int that starts each instruction; ids 2 and 30 to 33
        /// have no named constant and are handled, or ignored, only by literal values in the
        /// switch.
        /// </summary>
        public const int CMD_STARTCANCEL_DLG = 1;
        public const int CMD_UPLOAD_DATA = 3;
        public const int CMD_ADD_PAGE = 4;
        public const int CMD_SET_PAGE_CMD = 5;
        public const int CMD_ADD_COMPONENT = 6;
        public const int CMD_REQUEST_FOCUS = 7;
        public const int CMD_EXIT = 8;
        public const int CMD_OPENMENU = 9;
        public const int CMD_SHOW_MENU = 11;
        public const int CMD_SET_PAGE_TAB = 12;
        public const int CMD_REQUEST_TAB_OPEN = 13;
        public const int CMD_SEND_SMS = 14;
        public const int CMD_PLATFORMREQUEST = 15;
        public const int CMD_SET_X_FIX = 16;
        public const int CMD_SET_X_NEXTTO = 17;
        public const int CMD_SET_Y_FIX = 18;
        public const int CMD_SET_Y_NEXTTO = 19;
        public const int CMD_SET_Y_EQUAL = 20;
        public const int CMD_UPLOAD_URL = 21;
        public const int CMD_CLOSE_ANY_TAB = 22;
        public const int CMD_END_DLG = 23;
        private const int CMD_SET_TEXT_TO_TFIELD = 24;
        private const int CMD_ADD_FRIEND = 25;
        private const int CMD_START_CHATTO = 26;
        private const int CMD_START_CAROTO = 27;
        public const int CMD_STARTOK_DLG = 28;
        private const int CMD_START_DLG = 29;
        private const int CMD_OPEN_CAROTAB = 34;
        private const int CMD_SEND_A_BEAN = 35;
        private const int CMD_DISABLE_ENABLE_YAHOO = 36;
        /*
         * COMPONENT TYPE
         */
        public const byte COMPONENT_TEXTFIELD = 0;
        public const byte COMPONENT_LABEL = 1;
        public const byte COMPONENT_TEXT = 5;
        public const byte COMPONENT_LINK = 4;
        public const byte COMPONENT_IMAGE = 6;
        public const byte COMPONENT_CHOICE = 7;
        public const byte COMPONENT_IMAGE_LIST = 8;

        /// <summary>
        /// Set to true once a link component with one exact text is added; nothing in this class
        /// reads it or clears it.
        /// </summary>
        private static bool m_bWardrobeLinkAdded = false;

        /// <summary>
        /// Exit code for image-list blocks, 0xF00 (3840 decimal); it ends the block the same way
        /// CMD_EXIT does.
        /// </summary>
        public const int CMD_EXIT_IMAGELIST = 0xF00;
        /// <summary>
        /// Backing field for TabParent; it is static, so every page and menu click shares one tab
        /// host.
        /// </summary>
        private static TabManager m_tabParent;

        /// <summary>
        /// Reads the next length-prefixed string from the message stream; when
        /// VelsanixUtil.Language is not 2 the text goes through StringValidation.RemovedSignString,
        /// and otherwise it is returned unchanged; each call moves the stream past one string, just
        /// like a plain ReadString.
        /// </summary>
        public static string ReadStringFilteredSign(Message msg)
        {
            string text = SerializerHelper.ReadString(msg.Data);
            if (VelsanixUtil.Language != 2)
                return StringValidation.RemovedSignString(text);
            return text;
        }

        /// <summary>
        /// Runs a whole command block: each pass reads one command id and that command's operands
        /// from msg.Data, so each case must read exactly its own operands, or the next id is read
        /// from the wrong offset; menu clicks reenter this method with their stored bytes.
        /// </summary>
        public static void RunCodeBlockExecute(Message msg)
        {
            // A message with no data stream has nothing to interpret, so it returns before the
            // loop.
            if (msg.Data == null)
            {
                return;
            }
            // The loop ends only through a return: CMD_EXIT, CMD_EXIT_IMAGELIST, or an input check
            // that fails and moves focus; the switch has no default, so an id with no case reads
            // no operands and the loop goes on to the next int.
            while (true)
            {
                // Every instruction starts with a 4-byte command id; the operands that follow
                // depend on the id.
                int nCommand = SerializerHelper.ReadInt(msg.Data);
                switch (nCommand)
                {
                    // Reads a flag and, only when it is true, a byte array; nothing else is done
                    // with them, but the conditional read has to match the stream layout so the
                    // next command id lines up.
                    case CMD_DISABLE_ENABLE_YAHOO:
                        {
                            bool vislocal = SerializerHelper.ReadBoolean(msg.Data);
                            if (vislocal == true)
                            {
                                byte[] st_bpids = SerializerHelper.ReadBytes(msg.Data);
                            }
                            break;
                        }
                    // Reads a game ID string, gets a caro page for it, adds it as a tab and
                    // switches to the last page, which is the page just added.
                    case CMD_OPEN_CAROTAB:
                        {
                            string sGameID = SerializerHelper.ReadString(msg.Data);
                            VelsanixCaroPage caroPage = VelsanixCaroPage.GetPage(sGameID);
                            VelsanixUtil.AddTabPage(TabParent, caroPage);
                            TabParent.SwichToLastPage();
                            break;
                        }
                    // The operands come in a fixed order of title, question, OK command bytes,
                    // "no" text, "no" command bytes, cancel text and cancel command bytes; the
                    // byte arrays are nested command blocks that TabParent.StartDialog receives
                    // unparsed.
                    case CMD_START_DLG:
                        {
                            string title = SerializerHelper.ReadString(msg.Data);
                            string question = SerializerHelper.ReadString(msg.Data);
                            byte[] okCmd = SerializerHelper.ReadBytes(msg.Data);
                            string noText = SerializerHelper.ReadString(msg.Data);
                            byte[] noCmd = SerializerHelper.ReadBytes(msg.Data);
                            string cancelText = SerializerHelper.ReadString(msg.Data);
                            byte[] cancelCmd = SerializerHelper.ReadBytes(msg.Data);
                            // The three command byte arrays go to the dialog unchanged, so each
                            // button can run its own block later.
                            TabParent.StartDialog(title, question, okCmd, noText, noCmd, cancelText, cancelCmd);
                            break;
                        }
                    // Reads one sign-filtered string and shows it in an OK dialog on the tab host.
                    case CMD_STARTOK_DLG:
                        {
                            /*
                             * Read command from server
                             */
                            string m_sMessage = ReadStringFilteredSign(msg);
                            /*
                             * execute
                             */
                            TabParent.StartOKDialog(m_sMessage);
                            break;
                        }
                    // Reads a sign-filtered web ID string and passes it to
                    // VelsanixOutService.GameCaroRequestInfo; no tab is opened here, unlike
                    // CMD_OPEN_CAROTAB.
                    case CMD_START_CAROTO:
                        {
                            /*
                             * Read command from server
                             */
                            string m_sWeb_ID = ReadStringFilteredSign(msg);
                            /*
                             * execute
                             */
                            VelsanixOutService.GameCaroRequestInfo(m_sWeb_ID);
                            break;
                        }
                    // Reads a sign-filtered web ID, gets the chat page for it, adds it as a tab
                    // and makes it the current tab.
                    case CMD_START_CHATTO:
                        {
                            /*
                             * Read command from server
                             */
                            string m_sWeb_ID = ReadStringFilteredSign(msg);

                            VelsanixChatPage _chatpg = VelsanixChatPage.GetPage(m_sWeb_ID);
                            VelsanixUtil.AddTabPage(TabParent, _chatpg);
                            TabParent.SwichToLastPage();
                            break;
                        }
                    // Reads a sign-filtered user name and passes it to TabParent.DoAddFriend.
                    case CMD_ADD_FRIEND:
                        {
                            /*
                             * Read command from server
                             */
                            string m_sUsrName = ReadStringFilteredSign(msg);

                            TabParent.DoAddFriend(m_sUsrName);
                            break;
                        }
                    // Operands are int web ID, int component ID, then a sign-filtered string; the
                    // string is always read, but it is applied only when the control is a
                    // TextBoxPlus.
                    case CMD_SET_TEXT_TO_TFIELD:
                        {
                            /*
                             * Read command from server
                             */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            int nComponentID = SerializerHelper.ReadInt(msg.Data);
                            string m_sText = ReadStringFilteredSign(msg);
                            /*
                             * execute add set text
                             */
                            VelsanixCustomPage m_customPage = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            // The control is checked for null and for its type, so an unknown
                            // component ID or a non-text control leaves the page unchanged.
                            System.Windows.Forms.Control m_control = m_customPage.GetComponentFromComID(nComponentID);
                            if (m_control != null)
                                if (m_control is GDIPlusLib.ControlPlus.TextBoxPlus)
                                {
                                    m_control.Text = m_sText;
                                }
                            break;
                        }
                    // Takes no operands, so the loop goes straight on to the next command id.
                    case CMD_END_DLG:
                        {
                            break;
                        }
                    // Closes a tab chosen by a string title, whereas CMD_CLOSE_TAB closes one by
                    // its int web ID.
                    case CMD_CLOSE_ANY_TAB:
                        {
                            string m_webID = ReadStringFilteredSign(msg);
                            TabParent.RemovePageFromTitle(m_webID);
                            break;

                        }
                    // Reads a URL string and sends it back through the same upload channel as
                    // CMD_UPLOAD_DATA, with 0 written in the web ID slot ahead of the URL.
                    case CMD_UPLOAD_URL:
                        {
                            /*
                             * Read command from server
                             */
                            string m_sUrl = ReadStringFilteredSign(msg);
                            // A new empty message serves only as a write buffer here; its Data
                            // bytes are what gets uploaded.
                            Message m_message = new Message(0, 0);
                            SerializerHelper.WriteInt(0, m_message.Data);
                            SerializerHelper.WriteString(m_sUrl, m_message.Data);
                            VelsanixOutService.UpLoadCustomPages(m_message.Data.ToArray());
                            break;
                        }
                    // Operands are web ID, component ID and new X; the control keeps its current
                    // Y, so X=50 on a control at (10, 80) moves it to (50, 80).
                    case CMD_SET_X_FIX:
                        {
                            /*
                             * Read command from server
                             */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            int nComponentID = SerializerHelper.ReadInt(msg.Data);
                            int nLocationX = SerializerHelper.ReadInt(msg.Data);
                            /*
                             * execute add set data
                             */
                            VelsanixCustomPage m_customPage = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            System.Windows.Forms.Control m_control = m_customPage.GetComponentFromComID(nComponentID);
                            m_control.Location = new System.Drawing.Point(nLocationX, m_control.Location.Y);

                            break;
                        }
                    // Operands are web ID, component ID and new Y; the control keeps its current
                    // X.
                    case CMD_SET_Y_FIX:
                        {
                            /*
                             * Read command from server
                             */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            int nComponentID = SerializerHelper.ReadInt(msg.Data);
                            int nLocationY = SerializerHelper.ReadInt(msg.Data);
                            /*
                             * execute add set data
                             */
                            VelsanixCustomPage m_customPage = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            System.Windows.Forms.Control m_control = m_customPage.GetComponentFromComID(nComponentID);
                            m_control.Location = new System.Drawing.Point(m_control.Location.X, nLocationY);
                            break;
                        }
                    // Places the first component 10 pixels to the right of the second one's right
                    // edge and keeps its own Y; for example, a left control at X=20 with Width=100
                    // puts the target at X=20+100+10=130.
                    case CMD_SET_X_NEXTTO:
                        {
                            /*
                             * Read command from server
                             */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            int nComID_NTo = SerializerHelper.ReadInt(msg.Data);
                            int nComID_AtLeft = SerializerHelper.ReadInt(msg.Data);
                            /*
                             * execute add set data
                             */
                            VelsanixCustomPage m_customPage = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            System.Windows.Forms.Control m_NTo_control = m_customPage.GetComponentFromComID(nComID_NTo);
                            System.Windows.Forms.Control m_AtLeft_control = m_customPage.GetComponentFromComID(nComID_AtLeft);
                            // This uses the left control's current Location and Width, so that
                            // control must already be placed and sized, or the result is computed
                            // from stale values.
                            m_NTo_control.Location = new System.Drawing.Point(m_AtLeft_control.Location.X + m_AtLeft_control.Width + 10, m_NTo_control.Location.Y);
                            break;
                        }
                    // Copies the Y of the second component onto the first and keeps the first
                    // one's X, which lines the two up in one row.
                    case CMD_SET_Y_EQUAL:
                        {
                            /*
                             * Read command from server
                             */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            int nComID_YToModel = SerializerHelper.ReadInt(msg.Data);
                            int nComID_YModel = SerializerHelper.ReadInt(msg.Data);
                            /*
                             * execute add set data
                             */
                            VelsanixCustomPage m_customPage = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            System.Windows.Forms.Control m_YToModel_control = m_customPage.GetComponentFromComID(nComID_YToModel);
                            System.Windows.Forms.Control m_YModel_control = m_customPage.GetComponentFromComID(nComID_YModel);
                            m_YToModel_control.Location = new System.Drawing.Point(m_YToModel_control.Location.X, m_YModel_control.Location.Y);
                            break;
                        }
                    // Places the slave component 2 pixels below the master's bottom edge; a master
                    // at Y=40 with Height=25 puts the slave at Y=40+25+2=67, and the slave keeps
                    // its X.
                    case CMD_SET_Y_NEXTTO:
                        {
                            /*
                             * Read command from server
                             */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            int nCom_Slave = SerializerHelper.ReadInt(msg.Data);
                            int nCom_Master = SerializerHelper.ReadInt(msg.Data);
                            /*
                             * execute add set data
                             */
                            VelsanixCustomPage m_customPage = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            System.Windows.Forms.Control m_YNextToControl = m_customPage.GetComponentFromComID(nCom_Slave);
                            System.Windows.Forms.Control m_YMaster_control = m_customPage.GetComponentFromComID(nCom_Master);
                            m_YNextToControl.Location = new System.Drawing.Point(m_YNextToControl.Location.X, m_YMaster_control.Location.Y + m_YMaster_control.Height + 2);
                            break;
                        }
                    // Reads one sign-filtered string only to advance the stream; nothing else
                    // happens with it here.
                    case CMD_PLATFORMREQUEST:
                        {
                            /* read and run code */
                            string m_sPlatform = ReadStringFilteredSign(msg);
                            break;
                        }
                    // Operands are a content-source byte, then either a constant string or a web
                    // ID, component ID and notification flag, and then the phone number string
                    // last.
                    case CMD_SEND_SMS:
                        {
                            /* read and run code */
                            byte nSMSContentType = SerializerHelper.ReadByte(msg.Data);
                            string m_content = string.Empty;
                            // Any byte other than VALUE_IS_CONSTANT is treated as the component
                            // form, so values other than 0 and 1 also read the web ID path.
                            if (nSMSContentType == VALUE_IS_CONSTANT)
                                /* SMSContentType is constant string */
                                m_content = ReadStringFilteredSign(msg);
                            else
                            {
                                /* SMSContentType is from component */
                                int nWebID = SerializerHelper.ReadInt(msg.Data);
                                VelsanixCustomPage m_page = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                                int nComID = SerializerHelper.ReadInt(msg.Data);
                                // The notification flag is read before the control lookup, in the
                                // order the stream gives, so the phone number that follows lines
                                // up.
                                bool bNotificationNULL = SerializerHelper.ReadBoolean(msg.Data);
                                System.Windows.Forms.Control m_control = m_page.GetComponentFromComID(nComID);
                                // Only a TextBoxPlus gives content; any other control leaves the
                                // content empty, and the SMS is still sent with that empty text.
                                if (m_control is GDIPlusLib.ControlPlus.TextBoxPlus)
                                {
                                    m_content = ((GDIPlusLib.ControlPlus.TextBoxPlus)m_control).Text;
                                    if (bNotificationNULL == true)
                                        if (m_content.Equals(string.Empty))
                                        {
                                            /* RequestFocus */
                                            m_page.Focus();
                                            return;
                                        }
                                }
                            }
                            // Read last, so an empty-field abort that returns above never reaches
                            // this read, and the whole rest of the block is dropped along with the
                            // SMS.
                            string m_numberPhone = ReadStringFilteredSign(msg);
                            VelsanixUtil.SendSMS(m_numberPhone, m_content);
                            break;
                        }
                    // Removes the tab whose page has the given int web ID.
                    case CMD_CLOSE_TAB:		// CMD_CLOSECONTENT
                        {
                            /* read and run code */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            TabParent.RemovePageFromWebID(nWebID);
                            break;
                        }
                    // Reads a callback flag and a message string; no dialog is opened here, and
                    // the reads only keep the stream aligned.
                    case CMD_STARTCANCEL_DLG:
                        {
                            bool isHaveCallBack = SerializerHelper.ReadBoolean(msg.Data);
                            string dlgMessage = SerializerHelper.ReadString(msg.Data);
                            break;
                        }
                    // Builds an upload payload that starts with the web ID, followed by one value
                    // for each parameter in stream order, and sends it with
                    // VelsanixOutService.UpLoadCustomPages.
                    case CMD_UPLOAD_DATA:
                        {
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            // Message(0, 0) is used only as a byte buffer; its Data is turned into
                            // an array at the end and uploaded.
                            Message msg_upload = new Message(0, 0);
                            SerializerHelper.WriteInt(nWebID, msg_upload.Data);
                            // Parameter count; each parameter is a type byte, a value-source byte,
                            // then type-specific data; for example, 2 parameters (integer constant
                            // 5, string constant "a") upload as webID, 5, "a".
                            int nParametersTotal = SerializerHelper.ReadInt(msg.Data);
                            for (int n = 0; n < nParametersTotal; n++)
                            {
                                byte nType = SerializerHelper.ReadByte(msg.Data);
                                byte nValueType = SerializerHelper.ReadByte(msg.Data);
                                // Any combination of type and value source that no branch handles
                                // reads nothing more and writes nothing, so the payload has no
                                // slot for that parameter.
                                if (nType == INTEGER_PARAMETERS)
                                {
                                    if (nValueType == VALUE_IS_CONSTANT)
                                    {
                                        // A constant integer is copied straight from the incoming
                                        // stream to the payload.
                                        int nInteger = SerializerHelper.ReadInt(msg.Data);
                                        SerializerHelper.WriteInt(nInteger, msg_upload.Data);
                                    }
                                    else if (nValueType == VALUE_GET_FROM_COMPONENTS)
                                    {
                                        /*
                                         * OTHER PARAMETERS HAS BEEN READ
                                         */
                                        int nComWebID = SerializerHelper.ReadInt(msg.Data);
                                        // For component-sourced values the stream gives page web
                                        // ID, component ID and notification flag in this order;
                                        // all three are read before the control type is checked.
                                        VelsanixCustomPage m_page = VelsanixCustomPage.GetCustomPageFromWebID(nComWebID);
                                        int nComID = SerializerHelper.ReadInt(msg.Data);
                                        System.Windows.Forms.Control m_control = m_page.GetComponentFromComID(nComID);
                                        bool bNotificationNULL = SerializerHelper.ReadBoolean(msg.Data);
                                        // A TextBoxPlus must hold text that int.Parse accepts; a
                                        // ComboBox gives its SelectedIndex, which in WinForms is
                                        // -1 when nothing is selected.
                                        if (m_control is GDIPlusLib.ControlPlus.TextBoxPlus)
                                        {
                                            string st_text = ((GDIPlusLib.ControlPlus.TextBoxPlus)m_control).Text;
                                            // With the notification flag set, an empty field moves
                                            // focus to it and returns, which abandons the rest of
                                            // the block and sends no upload at all.
                                            if (bNotificationNULL == true)
                                                if (st_text.Equals(string.Empty))
                                                {
                                                    /* RequestFocus */
                                                    m_page.RequesComponentFocus(nComID);
                                                    return;
                                                }
                                            // Holds the parsed field value; the 0 start value is
                                            // never sent, since a parse failure returns first.
                                            int nData = 0;
                                            try
                                            {
                                                // int.Parse rejects empty text, text that is not a
                                                // number and values outside the int range; each of
                                                // these lands in the catch below.
                                                nData = int.Parse(st_text);
                                            }
                                            catch
                                            {
                                                // An unparsable field gets focus and the whole block
                                                // stops, even when the notification flag was false.
                                                m_page.RequesComponentFocus(nComID);
                                                return;
                                            }

                                            // Only a parsed value reaches the payload, written as
                                            // a 4-byte int.
                                            SerializerHelper.WriteInt(nData, msg_upload.Data);
                                        }
                                        else if (m_control is System.Windows.Forms.ComboBox)
                                        {
                                            // Sends the index of the selected item, not its text;
                                            // the string branch below sends the text.
                                            int nSelectedIndex = ((System.Windows.Forms.ComboBox)m_control).SelectedIndex;
                                            SerializerHelper.WriteInt(nSelectedIndex, msg_upload.Data);
                                        }
                                    }
                                }
                                else if (nType == STRING_PARAMENTERS)
                                {
                                    if (nValueType == VALUE_IS_CONSTANT)
                                    {
                                        // Constant strings are sign-filtered on read, but text
                                        // taken from components is uploaded as typed.
                                        String st_string = ReadStringFilteredSign(msg);
                                        SerializerHelper.WriteString(st_string, msg_upload.Data);
                                    }
                                    else if (nValueType == VALUE_GET_FROM_COMPONENTS)
                                    {
                                        int nComWebID = SerializerHelper.ReadInt(msg.Data);
                                        VelsanixCustomPage m_page = VelsanixCustomPage.GetCustomPageFromWebID(nComWebID);
                                        int nComID = SerializerHelper.ReadInt(msg.Data);
                                        System.Windows.Forms.Control m_control = m_page.GetComponentFromComID(nComID);
                                        bool bNotificationNULL = SerializerHelper.ReadBoolean(msg.Data);
                                        // A TextBoxPlus string is checked for emptiness only when
                                        // the notification flag is set; otherwise an empty string
                                        // is uploaded.
                                        if (m_control is GDIPlusLib.ControlPlus.TextBoxPlus)
                                        {
                                            string st_text = m_control.Text;
                                            if (bNotificationNULL == true)
                                                if (st_text.Equals(string.Empty))
                                                {
                                                    /* RequestFocus */
                                                    m_page.RequesComponentFocus(nComID);
                                                    return;
                                                }
                                            SerializerHelper.WriteString(st_text, msg_upload.Data);
                                        }
                                        else if (m_control is System.Windows.Forms.ComboBox)
                                        {
                                            // A ComboBox gives its displayed text, and the
                                            // notification flag is read but not checked for it.
                                            string st_text = ((System.Windows.Forms.ComboBox)m_control).Text;
                                            /*
                                             * Truong Hop Hien tai Tra ve String Bat Ke bNotification = True / False
                                             */
                                            SerializerHelper.WriteString(st_text, msg_upload.Data);
                                        }
                                    }
                                }
                                else if (nType == BOOLEAN_PARAMETERS)
                                {
                                    // Only constant booleans are handled; a component-sourced
                                    // boolean reads nothing more and adds nothing to the payload.
                                    if (nValueType == VALUE_IS_CONSTANT)
                                    {
                                        bool bConstant = SerializerHelper.ReadBoolean(msg.Data);
                                        SerializerHelper.WriteBoolean(bConstant, msg_upload.Data);
                                    }
                                }
                            }
                            /* sending data to server */
                            VelsanixOutService.UpLoadCustomPages(msg_upload.Data.ToArray());
                            // The upload is sent only after every parameter has been gathered; an
                            // early return above means nothing at all is sent.
                            break;
                        }
                    // Same parameter format as CMD_UPLOAD_DATA, but the values go into a network
                    // Message built with server-given main and sub command codes instead of an
                    // upload payload led by a web ID.
                    case CMD_SEND_A_BEAN:
                        {
                            /* read websv_command: main command - sub command*/
                            int main_cmd = SerializerHelper.ReadInt(msg.Data);
                            int sub_cmd = SerializerHelper.ReadInt(msg.Data);
                            // Unlike the upload case, this Message is the real network packet, so
                            // its command codes matter.
                            Message msg_upload = new Message(main_cmd, sub_cmd);
                            /* read and run code */

                            int nParametersTotal = SerializerHelper.ReadInt(msg.Data);
                            // Each parameter is read and written exactly as in CMD_UPLOAD_DATA;
                            // the only differences are how pages are looked up and how the result
                            // is sent.
                            for (int n = 0; n < nParametersTotal; n++)
                            {
                                byte nType = SerializerHelper.ReadByte(msg.Data);
                                byte nValueType = SerializerHelper.ReadByte(msg.Data);
                                if (nType == INTEGER_PARAMETERS)
                                {
                                    if (nValueType == VALUE_IS_CONSTANT)
                                    {
                                        int nInteger = SerializerHelper.ReadInt(msg.Data);
                                        SerializerHelper.WriteInt(nInteger, msg_upload.Data);
                                    }
                                    else if (nValueType == VALUE_GET_FROM_COMPONENTS)
                                    {
                                        /*
                                         * OTHER PARAMETERS HAS BEEN READ
                                         */
                                        int nComWebID = SerializerHelper.ReadInt(msg.Data);
                                        // Pages here are found with VelsanixCustomPage.GetPage,
                                        // while CMD_UPLOAD_DATA uses GetCustomPageFromWebID for
                                        // the same operands.
                                        VelsanixCustomPage m_page = VelsanixCustomPage.GetPage(nComWebID);
                                        int nComID = SerializerHelper.ReadInt(msg.Data);
                                        System.Windows.Forms.Control m_control = m_page.GetComponentFromComID(nComID);
                                        bool bNotificationNULL = SerializerHelper.ReadBoolean(msg.Data);
                                        // The same rules as in the upload case apply: the text
                                        // must be non-empty when flagged and must parse as an int,
                                        // and any failure focuses the field and stops the block
                                        // without sending.
                                        if (m_control is GDIPlusLib.ControlPlus.TextBoxPlus)
                                        {
                                            string st_text = m_control.Text;
                                            if (bNotificationNULL == true)
                                                if (st_text.Equals(string.Empty))
                                                {
                                                    /* RequestFocus */
                                                    m_page.RequesComponentFocus(nComID);
                                                    return;
                                                }
                                            // Holds the parsed value; a parse failure returns
                                            // before the 0 start value could be sent.
                                            int nData = 0;
                                            try
                                            {
                                                nData = int.Parse(st_text);
                                            }
                                            catch
                                            {
                                                m_page.RequesComponentFocus(nComID);
                                                return;
                                            }

                                            SerializerHelper.WriteInt(nData, msg_upload.Data);
                                        }
                                        else if (m_control is System.Windows.Forms.ComboBox)
                                        {
                                            // A ComboBox gives its SelectedIndex here as well.
                                            int nSelectedIndex = ((System.Windows.Forms.ComboBox)m_control).SelectedIndex;
                                            SerializerHelper.WriteInt(nSelectedIndex, msg_upload.Data);
                                        }
                                    }
                                }
                                else if (nType == STRING_PARAMENTERS)
                                {
                                    if (nValueType == VALUE_IS_CONSTANT)
                                    {
                                        String st_string = ReadStringFilteredSign(msg);
                                        SerializerHelper.WriteString(st_string, msg_upload.Data);
                                    }
                                    else if (nValueType == VALUE_GET_FROM_COMPONENTS)
                                    {
                                        int nComWebID = SerializerHelper.ReadInt(msg.Data);
                                        // For string parameters the page is again found with
                                        // GetPage, so it matches the integer branch of this case.
                                        VelsanixCustomPage m_page = VelsanixCustomPage.GetPage(nComWebID);
                                        int nComID = SerializerHelper.ReadInt(msg.Data);
                                        System.Windows.Forms.Control m_control = m_page.GetComponentFromComID(nComID);
                                        bool bNotificationNULL = SerializerHelper.ReadBoolean(msg.Data);
                                        if (m_control is GDIPlusLib.ControlPlus.TextBoxPlus)
                                        {
                                            string st_text = m_control.Text;
                                            if (bNotificationNULL == true)
                                                if (st_text.Equals(string.Empty))
                                                {
                                                    /* RequestFocus */
                                                    m_page.RequesComponentFocus(nComID);
                                                    return;
                                                }
                                            // Unless the notification flag stopped the block
                                            // above, the TextBoxPlus text is written as is, with
                                            // no sign filtering.
                                            SerializerHelper.WriteString(st_text, msg_upload.Data);
                                        }
                                        else if (m_control is System.Windows.Forms.ComboBox)
                                        {
                                            string st_text = ((System.Windows.Forms.ComboBox)m_control).Text;
                                            /*
                                             * Truong Hop Hien tai Tra ve String Bat Ke bNotification = True / False
                                             */
                                            SerializerHelper.WriteString(st_text, msg_upload.Data);
                                        }
                                    }
                                }
                                else if (nType == BOOLEAN_PARAMETERS)
                                {
                                    // Component-sourced booleans are skipped here as well, with
                                    // nothing read and nothing written.
                                    if (nValueType == VALUE_IS_CONSTANT)
                                    {
                                        bool bConstant = SerializerHelper.ReadBoolean(msg.Data);
                                        SerializerHelper.WriteBoolean(bConstant, msg_upload.Data);
                                    }
                                }
                            }
                            // Sends the finished message on the Velsanix network instance, and
                            // only once all parameters succeeded.
                            CNetwork.GetInstance(NetworkInstance.Velsanix).SendMessage(msg_upload);
                            break;
                        }
                    // Page creation is handed to RunCreatePageCode, which reads the title, web ID
                    // and auto-switch flag.
                    case CMD_ADD_PAGE:		// CMD_CREATEPAGE
                        {
                            RunCreatePageCode(msg);
                            break;
                        }
                    // Operands are web ID, command type byte, then the command block bytes and the
                    // title that RunCreateCommandCode reads; the menu item it builds is attached
                    // to the page with that type.
                    case CMD_SET_PAGE_CMD:
                        {
                            /* read and run code */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            VelsanixCustomPage m_page = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            byte nCommandType = SerializerHelper.ReadByte(msg.Data);
                            MenuItemPlus m_commnad = RunCreateCommandCode(msg);
                            m_page.AddMenuToPage(m_commnad, nCommandType);

                            break;
                        }
                    // Reads a tab count and that many plain strings (not sign-filtered), then sets
                    // them as the page's tab captions; a count of 0 gives an empty array.
                    case CMD_SET_PAGE_TAB:
                        {
                            /* read and run code */
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            VelsanixCustomPage m_page = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            int nTabTotal = SerializerHelper.ReadInt(msg.Data);
                            List<string> tabs = new List<string>();
                            for (int n = 0; n < nTabTotal; n++)
                                tabs.Add(SerializerHelper.ReadString(msg.Data));
                            m_page.SetPageTabs(tabs.ToArray());
                            break;
                        }
                    // Operands are web ID, component type byte, the fields for that type, and then
                    // the component ID last; every type branch must read all of its fields before
                    // the shared component ID read.
                    case CMD_ADD_COMPONENT:
                        {

                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            // The page comes from GetPage, so components can be added right after
                            // CMD_ADD_PAGE registered it.
                            VelsanixCustomPage m_page = VelsanixCustomPage.GetPage(nWebID);
                            // A type byte with no matching case reads no fields and leaves the
                            // component null; the component ID read below then takes the next int
                            // in the stream.
                            byte nType = SerializerHelper.ReadByte(msg.Data);
                            System.Windows.Forms.Control m_componenet = null;
                            switch (nType)
                            {
                                // Text field: hint text, input style, then tab ID, passed on to
                                // PageUtilities.AddTextBox.
                                case COMPONENT_TEXTFIELD:
                                    {
                                        string sHint = ReadStringFilteredSign(msg);
                                        int nInputStyle = SerializerHelper.ReadInt(msg.Data);
                                        int nTabID = SerializerHelper.ReadInt(msg.Data);
                                        m_componenet = PageUtilities.AddTextBox(m_page, sHint, nInputStyle, nTabID);
                                        break;
                                    }
                                // Label: text, tab ID, then a colour given as an int.
                                case COMPONENT_LABEL:
                                    {
                                        string st_text = ReadStringFilteredSign(msg);
                                        int nTabID = SerializerHelper.ReadInt(msg.Data);
                                        int nColor = SerializerHelper.ReadInt(msg.Data);
                                        m_componenet = PageUtilities.AddLabel(st_text, m_page, nTabID, nColor);
                                        break;
                                    }
                                // The click command is a nested command block kept as raw bytes
                                // for the link to run later.
                                case COMPONENT_LINK:
                                    {
                                        /* read: Text - tab - colour - click command */
                                        string m_sText = ReadStringFilteredSign(msg);
                                        int nTabID = SerializerHelper.ReadInt(msg.Data);
                                        int nColor = SerializerHelper.ReadInt(msg.Data);
                                        byte[] clickCmd = SerializerHelper.ReadBytes(msg.Data);
                                        // Exact comparison with a fixed text; only a link whose
                                        // text matches it sets m_bWardrobeLinkAdded.
                                        if (m_sText.Equals("Tu quan ao cua ban"))
                                            m_bWardrobeLinkAdded = true;
                                        m_componenet = PageUtilities.AddLinkLabel(m_page, m_sText, nColor, nTabID, clickCmd);
                                        break;
                                    }
                                // Plain text block: text, then tab ID.
                                case COMPONENT_TEXT:
                                    {
                                        /* read: Text - tab */
                                        string m_sText = ReadStringFilteredSign(msg);
                                        int nTabID = SerializerHelper.ReadInt(msg.Data);
                                        m_componenet = PageUtilities.AddText(m_page, m_sText, nTabID);
                                        break;
                                    }
                                // Image: tab ID, then the encoded image bytes, which are decoded
                                // into a Bitmap from a memory stream.
                                case COMPONENT_IMAGE:
                                    {
                                        int nTabID = SerializerHelper.ReadInt(msg.Data);
                                        byte[] imgData = SerializerHelper.ReadBytes(msg.Data);
                                        // The bitmap reads its stream for as long as it lives, so the stream stays open.
                                        MemoryStream inputStream = new MemoryStream(imgData);
                                        System.Drawing.Bitmap img = new System.Drawing.Bitmap(inputStream);

                                        m_componenet = PageUtilities.AddImage(m_page, img, nTabID);
                                        break;
                                    }
                                // Choice: prompt text, tab ID, item count, that many sign-filtered
                                // items, then a selection byte array, all in this order.
                                case COMPONENT_CHOICE:
                                    {
                                        string st_text = ReadStringFilteredSign(msg);
                                        int nTabID = SerializerHelper.ReadInt(msg.Data);
                                        int itemTotal = SerializerHelper.ReadInt(msg.Data);
                                        List<string> data = new List<string>();
                                        for (int n = 0; n < itemTotal; n++)
                                        {
                                            data.Add(ReadStringFilteredSign(msg));
                                        }
                                        // The selection bytes go to AddComboBox unparsed.
                                        byte[] chosenData = SerializerHelper.ReadBytes(msg.Data);
                                        m_componenet = PageUtilities.AddComboBox(m_page, st_text, data.ToArray(), nTabID, chosenData);
                                        break;
                                    }
                                // Image list: tab ID, a one-byte count (so at most 255 IDs), the
                                // IDs as ints, then width, height and a border flag.
                                case COMPONENT_IMAGE_LIST:
                                    {
                                        int nTabID = SerializerHelper.ReadInt(msg.Data);
                                        byte iSize = SerializerHelper.ReadByte(msg.Data);
                                        int[] list_id = new int[iSize];
                                        for (int i = 0; i < iSize; i++)
                                            list_id[i] = SerializerHelper.ReadInt(msg.Data);

                                        int iWidth = SerializerHelper.ReadInt(msg.Data);
                                        int iHeight = SerializerHelper.ReadInt(msg.Data);
                                        // The border flag is read only to move the stream forward
                                        // to the component ID.
                                        bool outborder = SerializerHelper.ReadBoolean(msg.Data);
                                        // If building the image box throws, the exception is
                                        // swallowed and the component stays null, but the stream
                                        // is already past its fields, so the block continues.
                                        try
                                        {
                                            m_componenet = PageUtilities.addImageBox(m_page, list_id, iWidth, iHeight, nTabID);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        break;
                                    }
                            }
                            // The component ID is the last operand of every component type.
                            int nComponentID = SerializerHelper.ReadInt(msg.Data);
                            // The control is registered under this ID, which the layout, focus and
                            // upload commands use to find it; it can be null after the cases
                            // above.
                            m_page.AddComponent(nComponentID, m_componenet);
                            break;
                        }
                    // Operands are web ID, then component ID; focus is moved to that component on
                    // its page.
                    case CMD_REQUEST_FOCUS:		// CMD_REQUEST_COMPONENT_FOCUS
                        {
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            VelsanixCustomPage m_page = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            int nComponentID = SerializerHelper.ReadInt(msg.Data);
                            m_page.RequesComponentFocus(nComponentID);
                            break;
                        }
                    // Operands are web ID, then a tab ID to open on that page.
                    case CMD_REQUEST_TAB_OPEN:
                        {
                            int nWebID = SerializerHelper.ReadInt(msg.Data);
                            VelsanixCustomPage m_page = VelsanixCustomPage.GetCustomPageFromWebID(nWebID);
                            int nTabID = SerializerHelper.ReadInt(msg.Data);
                            m_page.RequestOpenTab(nTabID);
                            break;
                        }
                    // A popup menu: a gravity byte, an item count, then for each item a title and
                    // a command block.
                    case CMD_SHOW_MENU:
                        {
                            byte gravity = SerializerHelper.ReadByte(msg.Data);
                            List<MenuItemPlus> vctControl = new List<MenuItemPlus>();
                            int iMenuItem = SerializerHelper.ReadInt(msg.Data);
                            for (int ui = 0; ui < iMenuItem; ui++)
                            {
                                string st_title = SerializerHelper.ReadString(msg.Data);
                                // Each item's command block is stored in Tag, so mn_Click can
                                // replay it through this interpreter.
                                byte[] msg_Id_Command = SerializerHelper.ReadBytes(msg.Data);
                                MenuItemPlus item = new MenuItemPlus();
                                item.Text = st_title;
                                item.Tag = msg_Id_Command;
                                item.Click += new EventHandler(mn_Click);
                                vctControl.Add(item);
                            }
                            // The gravity byte goes to ShowMenu unparsed.
                            TabParent.ShowMenu(gravity, vctControl);
                            break;
                        }
                    // Normal end of a block; blocks replayed from menu items and dialogs need this
                    // too to stop the loop.
                    case CMD_EXIT:
                        {
                            return;
                        }
                    // Also ends the block; this id is checked the same way as the other command
                    // ids.
                    case CMD_EXIT_IMAGELIST:
                        {
                            return;
                        }
                    // These ids take no operands and do nothing, so the loop goes straight on to
                    // the next command.
                    case CMD_OPENMENU:
                    case 10:		// CMD_CLOSEMENU
                    case 30:		// CMD_STARTPLAYING_MUSIC
                    case 31:		// CMD_STOPPLAYING_MUSIC
                    case 32:		// CMD_STARTPLAYING_VIDEO
                    case 33:		// CMD_STOPPLAYING_VIDEO
                        break;
                }
            }
        }

        /* auto: run CMD_CREATEPAGE command block */
        private static void RunCreatePageCode(Message msg)
        {
            /* read and run code */
            string st_title = SerializerHelper.ReadString(msg.Data);
            // The title comes before the web ID in the stream, so the title is read first even
            // though it is assigned later.
            int nWebID = SerializerHelper.ReadInt(msg.Data);
            // Any tab with this web ID is removed first, so resending the same page replaces its
            // tab instead of adding a second one.
            TabParent.RemovePageFromWebID(nWebID);
            // GetPage gives the page object that later commands for this web ID act on.
            VelsanixCustomPage m_page = VelsanixCustomPage.GetPage(nWebID);
            m_page.Title = st_title;
            // The page is added to the tab host before the auto-switch flag is read, so with the
            // flag set, SwichToLastPage selects this page.
            TabParent.AddTabPageFromServer(m_page);
            // A true flag makes the new page the current tab; false adds it in the background.
            Boolean bIsAutoSwitch = SerializerHelper.ReadBoolean(msg.Data);
            if (bIsAutoSwitch == true)
            {
                /* switch to the new page */
                TabParent.SwichToLastPage();
            }
        }
        /* auto: run CMD_SET_PAGECMD command */
        private static MenuItemPlus RunCreateCommandCode(Message msg)
        {
            // Command bytes come before the title in the stream, which is the reverse of the order
            // used for CMD_SHOW_MENU items.
            byte[] msData = SerializerHelper.ReadBytes(msg.Data);
            // The title is sign-filtered, unlike the plain titles of CMD_SHOW_MENU.
            string sTitle = ReadStringFilteredSign(msg);
            MenuItemPlus m_command = new MenuItemPlus();
            m_command.Text = sTitle;
            m_command.Tag = msData;
            // The page command is attached to mnItem_Click, which replays these bytes when the
            // item is chosen.
            m_command.Click += mnItem_Click;
            return m_command;
        }
        /* auto: Event Handle */
        private static void mnItem_Click(object sender, EventArgs e)
        {
            // A fresh Message whose Data is swapped for a stream over the stored bytes, so the
            // replay starts at the block's first command id.
            Message msg = new Message(0, 0);
            // The sender must be a MenuItemPlus whose Tag holds a byte array, or the casts throw.
            msg.Data = new MemoryStream((byte[])((MenuItemPlus)sender).Tag);
            RunCodeBlockExecute(msg);
        }

        /// <summary>
        /// Click handler for popup items from CMD_SHOW_MENU; it replays the item's stored command
        /// block the same way mnItem_Click does.
        /// </summary>
        public static void mn_Click(object sender, EventArgs e)
        {
            // The Tag holds the command bytes read for this item in CMD_SHOW_MENU.
            byte[] msgData = (byte[])((MenuItemPlus)sender).Tag;
            Message msg = new Message(0, 0);
            // Each click wraps the same byte array in a new stream, so a menu item can be run
            // again and again, each time from the start.
            msg.Data = new MemoryStream(msgData);
            RunCodeBlockExecute(msg);
        }
    }
}
