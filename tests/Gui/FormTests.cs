/*
 * Checks forms that build their controls in BuildLayout through a builder that places each one by
 * row, column and column span. The tests check the positions and sizes that come out, and how the
 * arrow keys move the focus between neighbouring cells, wide cells and empty ones. They also check
 * that the blue or OK key clicks the focused button, and that OnClosing can refuse a close until
 * it allows it, after which OnClosed runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;
using Xunit;
using static Tests.Gui.GuiHost;

namespace Tests.Gui
{
    public class FormTests
    {
        /// <summary>
        /// Row 1: A, B; row 2: C over both columns; row 3: D and a label.
        /// </summary>
        private class GridForm : Form
        {
            public Button A, B, C, D;
            public readonly List<string> Clicks = new List<string>();

            public GridForm()
            {
                Caption = "GRID";
            }

            protected override void BuildLayout(FormLayoutBuilder builder)
            {
                A = builder.AddButton(1, 1, 1);
                B = builder.AddButton(1, 2, 1);
                C = builder.AddButton(2, 1, 2);
                D = builder.AddButton(3, 1, 1);
                builder.AddLabel(3, 2, 1).Text = "LABEL";
                // Each button is named after the current count of Clicks, and adding that name
                // raises the count, so the four buttons become BUTTON 0 to BUTTON 3.
                foreach (var button in new[] { A, B, C, D })
                {
                    button.Text = "BUTTON " + Clicks.Count;
                    var name = button.Text;
                    // name is declared inside the loop, so each handler records its own button's
                    // text.
                    button.Click += (s, e) => Clicks.Add(name);
                    Clicks.Add(name);
                }
                // The list is emptied after the naming, so it holds only real clicks from here on.
                Clicks.Clear();
            }
        }

        /// <summary>
        /// The codes are written to /dev/buttons with the scanner tests' helper, not posted as Keys
        /// values the way Press does.
        /// </summary>
        private static void PressOnDevice(string codes)
        {
            Scanner.ScannerTests.Send("/dev/buttons", codes);
        }

        [Fact]
        public void GridLayoutFocusMovesAndClicksByDeviceKeys()
        {
            Run(() => new GridForm(), form =>
            {
                WaitForScreen("GRID");
                foreach (var text in new[] { "BUTTON 0", "BUTTON 1", "BUTTON 2", "BUTTON 3", "LABEL" })
                    WaitForScreen(text);
                // 320 wide in two columns; rows of (234 - 35) / 5 under the header
                Assert.Equal(new Point(5, 40), form.A.Location);
                Assert.Equal(new Size(155, 34), form.A.Size);
                Assert.Equal(new Point(165, 40), form.B.Location);
                Assert.Equal(new Size(315, 34), form.C.Size);
                // Columns are 160 px apart with a 5 px margin, so B starts at 165 and C is 2 × 160
                // − 5 = 315 wide. Rows are (234 − 35) / 5 = 39 px apart in integer division, so
                // row 3 starts at 40 + 2 × 39 = 118, each 34 px high.
                Assert.Equal(new Point(5, 118), form.D.Location);
                WaitFocused(form.A);

                PressOnDevice("\x8e\x0e"); // Right
                WaitFocused(form.B);
                Assert.False(form.A.Focused);
                PressOnDevice("\x90\x10"); // Down: C spans column 2
                WaitFocused(form.C);
                PressOnDevice("\x90\x10"); // Down
                WaitFocused(form.D);
                // The focus is checked once more by the text of the focused control.
                WaitFocused(form, "BUTTON 3");
                PressOnDevice("\x8f\x0f\x8f\x0f\x8d\x0d"); // Up, Up, Left
                WaitFocused(form.A);
                PressOnDevice("\x8e\x0e\x8a\x0a"); // Right, OK
                // The click is recorded after the key has been handled, so the test polls for it.
                // BUTTON 1 is B, the second button named in BuildLayout.
                Assert.True(WaitUntil(() => form.Clicks.Count == 1));
                Assert.Equal("BUTTON 1", form.Clicks[0]);
                PressOnDevice("\x89\x09"); // Back
            });
        }

        /// <summary>
        /// Row 1: A, B and the wide G over columns 3-4; row 2: C, a label, the wide D over 3-4, E.
        /// </summary>
        private class SpanForm : Form
        {
            public readonly List<string> Clicks = new List<string>();

            public SpanForm()
            {
                Caption = "SPANS";
            }

            protected override void BuildLayout(FormLayoutBuilder builder)
            {
                // Each entry is name, row, column and span, so G and D each cover columns 3 and 4.
                foreach (var cell in new[] { "A 1 1 1", "B 1 2 1", "G 1 3 2", "C 2 1 1", "D 2 3 2", "E 2 5 1" })
                {
                    var parts = cell.Split(' ');
                    var button = builder.AddButton(int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
                    button.Text = parts[0];
                    // parts belongs to this iteration, so each handler adds its own button's name.
                    button.Click += (s, e) => Clicks.Add(parts[0]);
                }
                builder.AddLabel(2, 2, 1).Text = "LABEL";
            }
        }

        [Fact]
        public void ArrowsReachTheNeighbourOfAWideControlAndKeepTheFocusWhereNoneIs()
        {
            Run(() => new SpanForm(), form =>
            {
                WaitFocused(form, "A");
                Press(Keys.Right, Keys.Right, Keys.Left, Keys.BlueButton); // A, B, G, back to B
                Press(Keys.Down, Keys.BlueButton); // nothing below B: B keeps it
                Press(Keys.Left, Keys.Down, Keys.Right, Keys.BlueButton); // A, C; a label right of C
                Press(Keys.Up, Keys.Right, Keys.Right, Keys.Down, Keys.Right, Keys.Up, Keys.BlueButton); // A, B, G, D, E; nothing above E
                // Four confirmations give B, B, C and E. A move onto the label, into an empty cell
                // or past the edge leaves the focus where it was.
                Assert.True(WaitUntil(() => form.Clicks.Count == 4), string.Join(",", form.Clicks));
                Assert.Equal(new[] { "B", "B", "C", "E" }, form.Clicks);
                Press(Keys.Back);
            });
        }

        [Fact]
        public void ClosingCanBeRefused()
        {
            var allow = false;
            RefusingForm refusing = null;
            // The form is kept from the factory so that Closed can still be checked after Run has
            // returned.
            Run(() => refusing = new RefusingForm(() => allow), form =>
            {
                WaitForScreen("REFUSING");
                Press(Keys.Back);
                Assert.True(WaitUntil(() => form.Asked == 1));
                // OnClosing has answered false. The pause gives a close time to happen before
                // Closed is checked.
                Thread.Sleep(300);
                Assert.False(form.Closed);
                // The next Back gets true from OnClosing, the form closes and Run returns.
                allow = true;
                Press(Keys.Back);
            });
            Assert.True(refusing.Closed);
        }

        private class RefusingForm : Form
        {
            private readonly System.Func<bool> m_allow;
            public int Asked;
            public bool Closed;

            public RefusingForm(System.Func<bool> allow)
            {
                m_allow = allow;
                Caption = "REFUSING";
            }

            protected override void BuildLayout(FormLayoutBuilder builder)
            {
                builder.AddButton(1, 1, 1).Text = "X";
            }

            /// <summary>
            /// Called for each close request. Its result decides whether the form closes, and Asked
            /// counts the requests.
            /// </summary>
            protected override bool OnClosing()
            {
                Asked++;
                return m_allow();
            }

            /// <summary>
            /// Runs only after a close was allowed, so Closed stays false while OnClosing refuses.
            /// </summary>
            protected override void OnClosed()
            {
                Closed = true;
            }
        }
    }
}
