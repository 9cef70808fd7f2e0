/*
 * Checks GDIPlusLib controls on their own, without the app or a server. TestList and TestGroup
 * subclass SmartList and GroupPlus to reach their protected mouse handlers and to record selection
 * and scroll calls. BuddyPlus and TextBoxPlus are driven through their public members and named
 * child controls. The notification's form is found among the open forms once it is shown. The list
 * tests use 20 px rows in a 100 px box, so five whole rows fit.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
using GDIPlusLib.Notification;
using Microsoft.WindowsCE.Forms;
using Xunit;

namespace VelsaNix.Tests
{
    /// <summary>
    /// The control library's rules the pages rest on: list selection and scrolling, group
    /// collapsing, the buddy row's status display and the notification's form answer.
    /// </summary>
    public class LibraryTests
    {
        #region Helpers
        private class TextItem : SmartListItem
        {
            private readonly string m_sText;
            public TextItem(string text) { m_sText = text; }
            /// <summary>
            /// The list draws a row from its item's ToString.
            /// </summary>
            public override string ToString() { return m_sText; }
        }

        /// <summary>A plain list with rows of 20 px that reports its first visible row and taps.</summary>
        private class TestList : SmartList
        {
            /// <summary>
            /// Counts every selection change, including the one that clears the selection.
            /// </summary>
            public int SelectionChanges;
            /// <summary>
            /// Stays -1 until the list reports a scroll. The override records the value without
            /// calling base.
            /// </summary>
            public int LastScrollValue = -1;

            public TestList(int rows)
            {
                ItemHeight = 20;
                Size = new Size(100, 100);      // five whole rows
                for (int i = 0; i < rows; i++)
                    Items.Add(new TextItem("row " + i));
            }

            /// <summary>
            /// The scroll bar's value is the index of the first visible row.
            /// </summary>
            public int FirstVisible { get { return vScroll.Value; } }

            /// <summary>
            /// The tap is at x 10 and the given y, relative to the list's top. With 20 px rows, y
            /// 25 falls in the second visible row.
            /// </summary>
            public void Tap(int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0)); }

            protected override void OnSelectedIndexChanged(System.EventArgs e)
            {
                SelectionChanges++;
                base.OnSelectedIndexChanged(e);
            }

            protected override void OnScrollBarValueChanged(int newVal)
            {
                LastScrollValue = newVal;
            }
        }

        private class TestGroup : GroupPlus
        {
            /// <summary>
            /// The glyph lies at the group's left, so Tap(10) hits it and Tap(100) lands on the
            /// name.
            /// </summary>
            public TestGroup() : base("Friends", GroupStatus.Expanded) { Size = new Size(215, 20); }
            public void Tap(int x) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 10, 0)); }
        }

        #endregion

        [Fact]
        public void SmartList_SelectingARowBelowTheViewScrollsItIntoViewAndTapsCountFromTheFirstVisibleRow()
        {
            using (TestList list = new TestList(12))
            {
                Assert.True(list.ShowScrollbar);
                Assert.Equal(-1, list.SelectedIndex);

                list.SelectedIndex = 10;
                // Rows 6..10 are the five that fit once row 10 is the last whole row.
                Assert.Equal(6, list.FirstVisible);
                Assert.Equal(6, list.LastScrollValue);
                Assert.Equal(1, list.SelectionChanges);

                list.Tap(25);                       // second visible row
                // 25 / 20 = 1 row past the first visible row 6, so row 7.
                Assert.Equal(7, list.SelectedIndex);

                list.SelectedIndex = 2;             // above the view: it becomes the first row
                Assert.Equal(2, list.FirstVisible);

                list.SelectedIndex = 99;            // past the end: no selection
                Assert.Equal(-1, list.SelectedIndex);
                // The changes counted are 10, 7, 2 and the clear to -1, four in all.
                Assert.Equal(4, list.SelectionChanges);
            }
        }

        [Fact]
        public void SmartList_ShortListHasNoScrollbarAndATapBelowTheRowsKeepsTheSelection()
        {
            using (TestList list = new TestList(3))
            {
                // Three rows take 60 px of the 100, so no scroll bar is shown.
                Assert.False(list.ShowScrollbar);
                list.Tap(45);
                // 45 / 20 = 2, so row 2.
                Assert.Equal(2, list.SelectedIndex);
                list.Tap(90);                       // empty space under the last row
                // 90 / 20 would be row 4, past the last row 2, so the tap leaves the selection
                // alone.
                Assert.Equal(2, list.SelectedIndex);

                list.Items.Clear();
                // Clearing the items also clears the selection.
                Assert.Equal(-1, list.SelectedIndex);
            }
        }

        [Fact]
        public void GroupPlus_TappingTheGlyphTogglesTheGroupAndReportsOnlyRealChanges()
        {
            using (TestGroup group = new TestGroup())
            {
                var raised = new System.Collections.Generic.List<bool>();
                group.OnGroupStatusChanged += delegate(object sender, bool isCollapsed)
                {
                    Assert.Same(group, sender);
                    raised.Add(isCollapsed);
                };

                group.Tap(10);
                // The glyph tap collapses the group and raises true.
                Assert.Equal(GroupStatus.Collapsed, group.Status);
                // Setting the value the group already has raises nothing.
                group.Status = GroupStatus.GROUP_COLLAPSED;     // same value, another spelling
                group.Tap(100);                                 // on the name, not the glyph
                group.Tap(10);

                Assert.Equal(GroupStatus.Expanded, group.Status);
                // The tap on the name changes nothing, and the second glyph tap expands the group
                // and raises false, so only two events are raised.
                Assert.Equal(new[] { true, false }, raised);
            }
        }

        [Fact]
        public void BuddyPlus_StatusPictureAndTextFollowTheStatus()
        {
            using (BuddyPlus buddy = new BuddyPlus(true, CultureInfo.InvariantCulture))
            {
                PictureBox picStatus = (PictureBox)buddy.Controls["picStatus"];
                Control lblStatus = buddy.Controls["lblStatus"];

                // Status is set before the text, because the text is dropped while the buddy is
                // not online.
                buddy.Status = BuddyPlus.STATUS_ONLINE;
                buddy.StatusString = "At work";
                Image online = picStatus.Image;
                Assert.NotNull(online);
                Assert.Equal("At work", lblStatus.Text);

                buddy.Status = BuddyPlus.STATUS_BOT;            // a bot keeps picture and text
                Assert.Same(online, picStatus.Image);
                Assert.Equal("At work", lblStatus.Text);

                buddy.Status = BuddyPlus.STATUS_INVISIBLE;      // shown as offline
                Assert.NotNull(picStatus.Image);
                Assert.NotSame(online, picStatus.Image);
                // Invisible shows a different picture and clears the status text.
                Assert.Equal(string.Empty, lblStatus.Text);

                buddy.StatusString = "ignored while not online";
                Assert.Equal(string.Empty, buddy.StatusString);

                buddy.SelectedChanged(true);
                buddy.SelectedChanged(false);                   // the highlight goes with the selection
                // After selecting and then deselecting, BackColor is back to white.
                Assert.Equal(Color.White, buddy.BackColor);
            }
        }

        [Fact]
        public void TextBoxPlus_PromptKeepsTheTextColourAndAPasteLeavesAReadOnlyBox()
        {
            using (Form form = new Form())
            using (TextBoxPlus box = new TextBoxPlus())
            {
                // ForeColor is set before the prompt. Showing the prompt, setting empty text and
                // then real text must all leave blue.
                box.ForeColor = Color.Blue;
                box.TextPrompt = "Status";
                form.Controls.Add(box);                         // empty: the prompt shows
                box.Text = string.Empty;                        // and is set again
                box.Text = "at lunch";
                Assert.Equal(Color.Blue, box.ForeColor);

                Clipboard.SetDataObject("0123456789");
                box.ReadOnly = true;
                // Item 4 of the context menu is the paste the test name describes. With ReadOnly
                // set, the clipboard text does not reach the box.
                box.ContextMenu.MenuItems[4].PerformClick();
                Assert.Equal("at lunch", box.Text);
            }
        }

        [Fact]
        public void Notification_SubmitKeyAnswersNameEqualsValueOfItsInput()
        {
            NotificationWithSoftKeys ntf = new NotificationWithSoftKeys();
            string response = null;
            ntf.ResponseSubmitted += delegate(object sender, ResponseSubmittedEventArgs e) { response = e.Response; };
            ntf.Caption = "Rename";
            ntf.Text = "<form>New <b>name</b>:<br/><input name=\"name\" type=\"text\" value=\"Friends\" /></form>";
            ntf.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Accept, "OK");
            ntf.RightSoftKey = new NotificationSoftKey(SoftKeyType.Back, "Cancel");
            // A long duration keeps the notification from hiding on its own during the test.
            ntf.InitialDuration = 99999;
            ntf.Visible = true;

            // Last picks the newest form if several of that name are open.
            Form form = Application.OpenForms.Cast<Form>().Last(f => f.Name == "NotificationWithSoftKeys");
            try
            {
                TextBox input = (TextBox)form.Controls.Find("name", true).Single();
                Assert.Equal("Friends", input.Text);
                input.Text = "Work";

                ((Button)form.Controls.Find("btnLeftSoftKey", true).Single()).PerformClick();
                // The Accept key answers the form's input as name=value and hides the
                // notification.
                Assert.Equal("name=Work", response);
                Assert.False(ntf.Visible);

                // Shown again, an emptied field answers "name=", and the dismiss key answers nothing.
                ntf.Visible = true;
                input = (TextBox)form.Controls.Find("name", true).Single();
                input.Text = string.Empty;
                ((Button)form.Controls.Find("btnLeftSoftKey", true).Single()).PerformClick();
                // An emptied field still answers its name, with nothing after the equals sign.
                Assert.Equal("name=", response);

                response = null;
                ntf.Visible = true;
                ((Button)form.Controls.Find("btnRightSoftKey", true).Single()).PerformClick();
                // The Back key hides the notification without raising ResponseSubmitted.
                Assert.Null(response);
                Assert.False(ntf.Visible);
            }
            finally
            {
                // Disposing here removes the form even when an assertion above fails.
                form.Dispose();
            }
        }
    }
}
