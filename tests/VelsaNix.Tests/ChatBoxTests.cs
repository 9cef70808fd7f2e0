/*
 * Checks how ChatBoxPlus lays text out, reading it back through its public Rows of Runs: a smiley
 * code taken from TreeDict becomes an image run, wrapping at a narrow width keeps every character
 * and starts each row at X 0, and adding a message moves the scroll bar to its last page. Each
 * test builds its own box with its own width or size, so the tests share no state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelsaNix.Controls;
using Xunit;

namespace VelsaNix.Tests
{
    /// <summary>
    /// The rules of the chat transcript: smiley codes become images, wrapping loses no text, and a
    /// new message brings the view to the last row.
    /// </summary>
    public class ChatBoxTests
    {
        /// <summary>
        /// Joins the Text of every run in every row with no separator. An image run carries a null
        /// Text, which StringBuilder.Append skips, so the result is the message text with any codes
        /// taken out.
        /// </summary>
        private static string AllText(ChatBoxPlus box)
        {
            StringBuilder sb = new StringBuilder();
            foreach (List<ChatBoxPlus.Run> row in box.Rows)
                foreach (ChatBoxPlus.Run run in row)
                    sb.Append(run.Text);
            return sb.ToString();
        }

        [Fact]
        public void SmileyCodeIsReplacedByItsImage()
        {
            string sCode = TreeDict.Instance.Codes.First();
            ChatBoxPlus box = new ChatBoxPlus();
            box.Width = 240;

            box.AddChatContent("bob", "hi " + sCode + " there", 0);

            List<ChatBoxPlus.Run> runs = box.Rows.SelectMany(r => r).ToList();
            Assert.Single(runs, r => r.Text == null && r.Image != null);
            // The code's two neighbouring spaces both stay, hence the double space. The "bob: "
            // prefix is the sender that AddChatContent puts in front.
            Assert.Equal("bob: hi  there", AllText(box));
        }

        [Fact]
        public void WrappingKeepsAllTextAndStartsEachRowAtTheLeft()
        {
            ChatBoxPlus box = new ChatBoxPlus();
            box.Width = 90;
            string sText = "a line long enough to wrap, then averyveryverylongwordwithoutspaces\nand a second line";

            box.AddSysMessage(sText);

            Assert.True(box.Rows.Count > 4);
            // The newline is dropped rather than turned into a space: it starts a new row but adds
            // no text to any run.
            Assert.Equal(sText.Replace("\n", ""), AllText(box));
            Assert.All(box.Rows, row => Assert.Equal(0, row[0].X));
        }

        [Fact]
        public void NewMessageScrollsToTheLastRow()
        {
            ChatBoxPlus box = new ChatBoxPlus();
            box.Size = new System.Drawing.Size(200, 60);
            for (int i = 0; i < 20; i++)
                box.AddSysMessage("message " + i);
            box.ScrollBar.Value = 0;

            box.AddSysMessage("last");

            Assert.True(box.ScrollBar.Value > 0);
            // For a WinForms scroll bar, Maximum - LargeChange + 1 is the highest Value that
            // scrolling can reach, which is the last page. For example, Maximum 100 and
            // LargeChange 11 give 90.
            Assert.Equal(box.ScrollBar.Maximum - box.ScrollBar.LargeChange + 1, box.ScrollBar.Value);
        }
    }
}
