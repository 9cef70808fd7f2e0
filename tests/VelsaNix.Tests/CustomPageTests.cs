/*
 * Drives custom pages through the same entry point the server's message 116 uses. Code writes a
 * program of ints, strings, bools and bytes with SerializerHelper. Execute appends exit and hands
 * the bytes to App.Tabs.OnCodeComming, and the assertions then look pages up by web id and their
 * controls by the component ids written into the program. Every test body runs through Run, which
 * starts a TestServer where App runs its forms and resets App. Afterwards Run removes web ids 900,
 * 901, 902 and -999, so no page is left open for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
using GDIPlusLib.OpenNetCF;
using VelsaNix.Controls;
using VelsaNix.Data;
using VelsaNix.Networking;
using VelsaNix.Tests.Support;
using Xunit;
using Message = VelsaNix.Networking.Message;

namespace VelsaNix.Tests
{
    /// <summary>
    /// Custom pages sent by the server (CodeExecute): the server's page after log in and its
    /// upload, then programs built here and run through TabManager.OnCodeComming.
    /// </summary>
    public class CustomPageTests
    {
        #region Helpers
        /// <summary>Writes a CodeExecute program: ints, strings, bools, bytes and nested blocks.</summary>
        private class Code
        {
            /// <summary>
            /// Holds the program in writing order. Every writer appends here and returns this so
            /// calls chain, and Bytes copies the whole buffer without resetting it.
            /// </summary>
            private readonly MemoryStream m_Stream = new MemoryStream();

            public Code I(params int[] values)
            {
                foreach (int v in values) SerializerHelper.WriteInt(v, m_Stream);
                return this;
            }

            public Code S(params string[] values)
            {
                foreach (string v in values) SerializerHelper.WriteString(v, m_Stream);
                return this;
            }

            public Code B(bool value)
            {
                SerializerHelper.WriteBoolean(value, m_Stream);
                return this;
            }

            public Code Y(byte value)
            {
                SerializerHelper.WriteByte(value, m_Stream);
                return this;
            }

            public Code Y(byte[] value)
            {
                SerializerHelper.WriteBytes(value, m_Stream);
                return this;
            }

            /// <summary>A nested block (an action), ended with exit.</summary>
            public Code Block(Code block)
            {
                // Appends exit (8) to the inner block's own stream, then writes those bytes as one
                // byte field through WriteBytes, so the reader gets the whole action as a unit it
                // runs only when chosen. Because the argument is changed, a Code should be passed
                // here only once.
                SerializerHelper.WriteBytes(block.I(8).m_Stream.ToArray(), m_Stream);
                return this;
            }

            public byte[] Bytes
            {
                get { return m_Stream.ToArray(); }
            }
        }

        /// <summary>
        /// Alpha FF with zero colour channels as a signed int; unchecked is needed because
        /// 0xFF000000 is larger than int.MaxValue.
        /// </summary>
        private const int OPAQUE_BLACK = unchecked((int)0xFF000000);

        /// <summary>Runs a program (ended with exit) as the server's message 116 does.</summary>
        private static void Execute(Code code)
        {
            // Appends exit to the caller's Code, so that Code must not be executed or extended
            // again. The pump lets queued UI work finish before the assertions run.
            App.Tabs.OnCodeComming(new Message(116, 1, code.I(8).Bytes));
            App.Pump(100);
        }

        private static Code Page(int webId, string title)
        {
            // Page header: opcode 4, the title, the web id and a bool. Components written after it
            // name the page by the same web id.
            return new Code().I(4).S(title).I(webId).B(true);
        }

        private static Code Label(Code c, int webId, string text, int compId)
        {
            // Component opcode 6 with kind byte 1, which the server page test finds as a label.
            // Then the text, -1, the opaque black value and the component id the tests later look
            // up.
            return c.I(6, webId).Y(1).S(text).I(-1, OPAQUE_BLACK, compId);
        }

        private static Code TextField(Code c, int webId, string caption, int compId)
        {
            // Kind byte 0 gives a text field; the server page test's component 2 is a TextBoxPlus.
            // Then the caption, 0 and -1, and the component id.
            return c.I(6, webId).Y(0).S(caption).I(0, -1, compId);
        }

        private static MenuItem LeftMenu(VelsanixCustomPage page)
        {
            // The left soft-key item; Submit and Close are found among its children. Show menu
            // fills item 1 instead.
            return page.Menu.MenuItems[0];
        }

        private static void Close(params int[] webIds)
        {
            // Run calls this for all four ids whatever the test opened, so some ids may have no
            // page.
            foreach (int id in webIds)
                VelsanixCustomPage.RemovePageFromWebID(id);
            App.Pump(100);
        }

        private static void Run(Action<TestServer> body)
        {
            // The server is created before the body so login and uploads have a peer, and it is
            // disposed only after the cleanup.
            App.Run(() =>
            {
                using (TestServer server = new TestServer())
                {
                    // Clears what an earlier test left in App before this body starts.
                    App.Reset();
                    try
                    {
                        body(server);
                    }
                    finally
                    {
                        // Cleanup errors are swallowed so they cannot replace the assertion that
                        // failed in the body. -999 is the web id the three-button dialog is
                        // registered under.
                        try { Close(900, 901, 902, -999); App.Reset(); }
                        catch (Exception) { }
                    }
                }
            });
        }
        #endregion

        #region Server page
        [Fact]
        public void ServerPage_AfterLogIn_SubmitGreetsTheName_CloseClosesTheTab()
        {
            Run(server =>
            {
                // Logging in makes the server send its page for web id 900. The page arrives
                // asynchronously, hence the wait before the lookup.
                Assert.True(App.Login("alice", "alice"));
                Assert.True(App.WaitFor(() => VelsanixCustomPage.GetCustomPageFromWebID(900) != null, 5000));
                VelsanixCustomPage page = VelsanixCustomPage.GetCustomPageFromWebID(900);
                Assert.Same(page, App.Selected);
                Assert.Equal("Portal", page.Text);

                // Label, text field, choice and link, one under the other.
                Control label = page.GetComponentFromComID(1);
                Control name = page.GetComponentFromComID(2);
                ComboBox choice = (ComboBox)page.GetComponentFromComID(3);
                Control link = page.GetComponentFromComID(4);
                Assert.Equal("Hello alice, what is your name?", label.Text);
                Assert.IsType<TextBoxPlus>(name);
                Assert.IsType<LinkLabel>(link);
                // Each control's top is at or below the previous control's bottom. On failure the
                // message prints all four bounds.
                Assert.True(label.Bottom <= name.Top && name.Bottom <= choice.Top && choice.Bottom <= link.Top,
                    label.Bounds + " " + name.Bounds + " " + choice.Bounds + " " + link.Bounds);

                // The name must not be empty: the link uploads nothing and focuses the field.
                App.Click(link);
                App.Pump(300);
                Assert.DoesNotContain("type=115", server.Log);

                name.Focus();
                name.Text = "Ann";
                choice.SelectedIndex = 1;
                MenuItem submit = LeftMenu(page).MenuItems.Cast<MenuItem>().First(m => m.Text == "Submit");
                submit.PerformClick();
                // Submit uploads the page, and the server answers with a new page under the same
                // web id 900. That page replaces the old object, so the wait checks identity, not
                // just presence.
                Assert.True(server.WaitForLog("page upload 900", 5000), server.Log);
                Assert.True(App.WaitFor(() => VelsanixCustomPage.GetCustomPageFromWebID(900) != null
                    && VelsanixCustomPage.GetCustomPageFromWebID(900) != page, 5000));
                // The replaced page is disposed, not reused for the answer.
                Assert.True(page.IsDisposed);
                VelsanixCustomPage greet = VelsanixCustomPage.GetCustomPageFromWebID(900);
                Assert.Same(greet, App.Selected);
                Assert.Equal("Good day, Ann!", greet.GetComponentFromComID(1).Text);

                // Close removes the page both from the web id lookup and from the tab control.
                LeftMenu(greet).MenuItems.Cast<MenuItem>().First(m => m.Text == "Close").PerformClick();
                App.Pump(100);
                Assert.Null(VelsanixCustomPage.GetCustomPageFromWebID(900));
                Assert.DoesNotContain(greet, App.Tabs.TabPages.Cast<TabPage>());
            });
        }
        #endregion

        #region Programs built here
        [Fact]
        public void Dialogs_OkAndThreeButtons_RunTheChosenAction_ThenCloseTheDialog()
        {
            Run(server =>
            {
                // Page 901 with a text field as component 1 gives the dialog's actions a target to
                // write into.
                Code c = Page(901, "Form");
                TextField(c, 901, "Answer", 1);
                Execute(c);

                // Opcode 28 shows a message box, which App.Dialogs records as caption|text.
                Execute(new Code().I(28).S("Saved"));
                Assert.Contains("Thong Bao|Saved", App.Dialogs);

                // Text and three buttons, each with its action.
                Execute(new Code().I(29).S("Keep the changes?")
                    .S("Yes").Block(new Code().I(24, 901, 1).S("yes"))
                    .S("No").Block(new Code().I(24, 901, 1).S("no"))
                    .S("Cancel").Block(new Code()));
                // Opcode 29 writes text, then label/action pairs; each action uses opcode 24 to
                // set component 1 of page 901. The dialog opens as a selected custom page under
                // web id -999, with its buttons on the left soft-key menu in the order written.
                VelsanixCustomPage dialog = VelsanixCustomPage.GetCustomPageFromWebID(-999);
                Assert.Same(dialog, App.Selected);
                Assert.Contains(dialog.Controls.Cast<Control>(), ctl => ctl.Text.Trim() == "Keep the changes?");
                MenuItem[] buttons = LeftMenu(dialog).MenuItems.Cast<MenuItem>().ToArray();
                Assert.Equal(new[] { "Yes", "No", "Cancel" }, buttons.Select(b => b.Text).ToArray());

                // No runs its action, which sets the field to "no", then closes and disposes the
                // dialog page.
                buttons[1].PerformClick();
                App.Pump(100);
                Assert.Equal("no", VelsanixCustomPage.GetCustomPageFromWebID(901).GetComponentFromComID(1).Text);
                Assert.Null(VelsanixCustomPage.GetCustomPageFromWebID(-999));
                Assert.True(dialog.IsDisposed);
            });
        }

        [Fact]
        public void ShowMenu_OpensThePagesMenu_ItsItemRunsItsCode_FocusAndPositions()
        {
            Run(server =>
            {
                Code c = Page(902, "Shop");
                Label(c, 902, "Item", 1);
                TextField(c, 902, "Count", 2);
                Label(c, 902, "Price", 3);
                Execute(c);
                VelsanixCustomPage page = VelsanixCustomPage.GetCustomPageFromWebID(902);
                Control item = page.GetComponentFromComID(1), count = page.GetComponentFromComID(2), price = page.GetComponentFromComID(3);

                // 16 x fix, 18 y fix, 17 right of, 20 same y, 19 below.
                Execute(new Code().I(16, 902, 1, 7).I(18, 902, 1, 9));
                // Opcodes 16 and 18 take web id, component id and a value: x becomes 7 and y
                // becomes 9 for component 1.
                Assert.Equal(new System.Drawing.Point(7, 9), item.Location);
                Execute(new Code().I(17, 902, 3, 1).I(20, 902, 3, 1));
                // Opcode 17 puts component 3 right of component 1 with a 10 px gap, and opcode 20
                // gives it the same top. So price lands at (item.Right + 10, item.Top).
                Assert.Equal(new System.Drawing.Point(item.Right + 10, item.Top), price.Location);
                Execute(new Code().I(19, 902, 2, 3));
                // Opcode 19 puts component 2 under component 3 with a 2 px gap.
                Assert.Equal(price.Bottom + 2, count.Top);

                // Page tabs: an image, a choice and an image list of tab 0 stay hidden until it opens; an empty tab opens too.
                MemoryStream png = new MemoryStream();
                // A 30 x 20 PNG written to memory supplies the image component's bytes.
                new System.Drawing.Bitmap(30, 20).Save(png, System.Drawing.Imaging.ImageFormat.Png);
                // Opcode 12 adds a count of 2 page tabs, Photos and Empty, to page 902.
                Execute(new Code().I(12, 902, 2).S("Photos", "Empty"));
                // Kind 6 is an image with id 4, kind 7 a choice of two items with an empty action
                // and id 5, and kind 8 an image list with id 6. Written after the tabs, they
                // belong to tab 0.
                Execute(new Code().I(6, 902).Y(6).I(0).Y(png.ToArray()).I(4)
                    .I(6, 902).Y(7).S("Size").I(0, 2).S("S", "M").Block(new Code()).I(5)
                    .I(6, 902).Y(8).I(0).Y(1).I(1, 20, 20).B(true).I(6));
                Control photo = page.GetComponentFromComID(4), size = page.GetComponentFromComID(5), gallery = page.GetComponentFromComID(6);
                PageTab[] tabs = page.pageTabs;
                Assert.True(tabs[0].components.Contains(photo) && tabs[0].components.Contains(size) && tabs[0].components.Contains(gallery));
                Assert.False(photo.Visible || size.Visible || gallery.Visible);
                // Opening tab 1 and then tab 0 makes tab 0 show its components. The empty tab
                // opening in between shows that a tab without components opens too.
                App.Click(tabs[1]);
                App.Click(tabs[0]);
                Assert.True(photo.Visible && size.Visible && gallery.Visible);
                // The shown components stack in writing order above the next tab's header.
                Assert.True(photo.Bottom <= size.Top && size.Bottom <= gallery.Top && gallery.Bottom <= tabs[1].Top,
                    photo.Bounds + " " + size.Bounds + " " + gallery.Bounds + " " + tabs[1].Bounds);
                // A part repainted gets the border of the whole box, not one around the part.
                using (System.Drawing.Bitmap shot = new System.Drawing.Bitmap(gallery.Width, gallery.Height))
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(shot))
                {
                    // The clip is (5,5,10,10). The corner pixel (0,0) lies outside it yet is
                    // opaque, so the border follows the whole control. Pixel (5,5) stays
                    // transparent, so no border was drawn around the clip.
                    App.Call(gallery, "OnPaint", new PaintEventArgs(g, new System.Drawing.Rectangle(5, 5, 10, 10)));
                    Assert.Equal(255, shot.GetPixel(0, 0).A);
                    Assert.Equal(0, shot.GetPixel(5, 5).A);
                }

                // (the window must hold the display's focus; a popup of an earlier test may have taken it)
                App.Main.Activate();
                App.Pump(100);
                // Opcode 7 focuses component 2 of page 902. Focus may sit on a child of the
                // TextBoxPlus, hence ContainsFocus.
                Execute(new Code().I(7, 902, 2));
                Assert.True(App.WaitFor(() => count.Focused || count.ContainsFocus, 2000));

                // Show menu: the right soft-key menu gets the items and opens (F2 through the Win32 stand-in).
                int sent = Win32.SentInputs.Length;
                // Opcode 11 takes a byte and a count of 2, then label/action pairs. Buy writes "1"
                // into component 2, and Close runs opcode 22 with the page title.
                Execute(new Code().I(11).Y(1).I(2)
                    .S("Buy").Block(new Code().I(24, 902, 2).S("1"))
                    .S("Close").Block(new Code().I(22).S("Shop")));
                MenuItem right = page.Menu.MenuItems[1];
                // One press of F2: down, then up.
                Assert.Equal(new[] { "113/0", "113/2" }, Win32.SentInputs.Skip(sent).Select(k => k.wVk + "/" + k.dwFlags).ToArray());
                Assert.Same(right, Win32.OpenedMenu);
                Assert.Equal(new[] { "Buy", "Close" }, right.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray());
                // Items run their actions at once: the count text is set without any pumping.
                right.MenuItems[0].PerformClick();
                Assert.Equal("1", count.Text);
                // Close's opcode 22 closes the page by its title, so page 902 leaves both the
                // lookup and the tabs.
                right.MenuItems[1].PerformClick();
                App.Pump(100);
                Assert.Null(VelsanixCustomPage.GetCustomPageFromWebID(902));
                Assert.DoesNotContain(page, App.Tabs.TabPages.Cast<TabPage>());
            });
        }

        [Fact]
        public void Reader_SkipsUnknownCommands_StopsAtExit_RunsNestedActionsOnlyWhenChosen()
        {
            Run(server =>
            {
                // 99 is unknown and skipped; 9 and 10 have no payload; nothing after exit runs.
                Code c = Page(901, "Rules").I(99).I(9, 10);
                Label(c, 901, "first", 1);
                // A link (kind 4) with text Go whose nested action creates label 3. The trailing 2
                // is the link's own component id.
                c.I(6, 901).Y(4).S("Go").I(-1, OPAQUE_BLACK).Block(Label(new Code(), 901, "from the link", 3)).I(2);
                // An explicit exit followed by a label 4 that must never be created.
                Label(c.I(8), 901, "after exit", 4);
                // Sent directly, not through Execute, so no second exit is appended and the reader
                // stops at the exit written above.
                App.Tabs.OnCodeComming(new Message(116, 1, c.Bytes));
                App.Pump(100);

                VelsanixCustomPage page = VelsanixCustomPage.GetCustomPageFromWebID(901);
                Assert.Equal("first", page.GetComponentFromComID(1).Text);
                // A component that was never created throws KeyNotFoundException; neither the
                // label after exit nor the link's label exist yet.
                Assert.Throws<KeyNotFoundException>(() => page.GetComponentFromComID(4));
                Assert.Throws<KeyNotFoundException>(() => page.GetComponentFromComID(3));

                // Component 2 is the link, and clicking it runs the stored action that creates
                // label 3.
                App.Click(page.GetComponentFromComID(2));
                Assert.Equal("from the link", page.GetComponentFromComID(3).Text);
            });
        }
        #endregion
    }
}
