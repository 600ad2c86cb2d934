/*
 * Drives the message dialog from the test thread. Answer starts the blocking ShowDialog call
 * through Begin, waits for the text and the focused first button, presses the keys and reads the
 * answer after End. The tests check which DialogResult each key path gives, and how a long message
 * is wrapped into lines that fit the dialog width.
 */
using System.Linq;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;
using Xunit;
using static Tests.Gui.GuiHost;

namespace Tests.Gui
{
    public class DialogTests
    {
        /// <summary>
        /// Keys are pressed only after the focus check, so none of them can reach the host form
        /// before the dialog is up.
        /// </summary>
        private static DialogResult Answer(HostForm host, string text, DialogButtons buttons, params Keys[] keys)
        {
            var result = (DialogResult)(-1);
            // The lambda stores ShowDialog's answer, and it is read only after End(shown), so the
            // value returned is the one the dialog closed with.
            var shown = Begin(() => result = Dialog.ShowDialog(host, text, buttons));
            WaitForScreen(text);
            WaitFocused(host, buttons == DialogButtons.Ok ? "OK" : "ДА");
            Press(keys);
            End(shown);
            return result;
        }

        [Fact]
        public void AnswersByKey()
        {
            Run(() => new HostForm(), host =>
            {
                Assert.Equal(DialogResult.Ok, Answer(host, "Печать?", DialogButtons.Ok, Keys.BlueButton));
                Assert.Equal(DialogResult.Yes, Answer(host, "Сбросить?", DialogButtons.YesNo, Keys.BlueButton));
                // Right moves the focus to the second button before the blue button confirms.
                Assert.Equal(DialogResult.No, Answer(host, "Сбросить?", DialogButtons.YesNo, Keys.Right, Keys.BlueButton));
                // In the OK/cancel dialog the second button is reached with Down instead.
                Assert.Equal(DialogResult.Cancel, Answer(host, "Закрыть?", DialogButtons.OkCancel, Keys.Down, Keys.BlueButton));
                Assert.Equal(DialogResult.Ok, Answer(host, "Закрыть?", DialogButtons.OkCancel, Keys.BlueButton));
                // Back gives the starting answer
                Assert.Equal(DialogResult.Ok, Answer(host, "Сбросить?", DialogButtons.YesNo, Keys.Back));
                Assert.Equal(DialogResult.Cancel, Answer(host, "Закрыть?", DialogButtons.OkCancel, Keys.Back));
                WaitForScreen("HOST BUTTON");
                Press(Keys.Back);
            });
        }

        [Fact]
        public void LongTextWrapsIntoFittedLines()
        {
            const string text = "Ошибка печати: нет бумаги в принтере, вставьте новый рулон и нажмите кнопку";
            Run(() => new HostForm(), host =>
            {
                var shown = Begin(() => Dialog.ShowDialog(host, text, DialogButtons.Ok));
                WaitForScreen("Ошибка печати:");
                // The message lines are picked out by their layer prefix, and the button caption
                // is left out so only the wrapped text remains.
                var lines = ScreenLines().Where(l => l.StartsWith("layer=1102 ") && TextOf(l) != "OK").Select(TextOf).ToList();
                Assert.True(lines.Count > 1);
                // Joining with single spaces gives the text back, so a break falls only at a space
                // and uses up exactly that one space.
                Assert.Equal(text, string.Join(" ", lines));
                // 18 px font: 10 px a character in at most 312 px
                Assert.All(lines, l => Assert.True(l.Length * 10 <= 312, l));
                Press(Keys.BlueButton);
                End(shown);

                // a word wider than the dialog is cut where the width ends
                var code = new string('7', 45);
                shown = Begin(() => Dialog.ShowDialog(host, "Код: " + code, DialogButtons.Ok));
                WaitForScreen("Код:");
                lines = ScreenLines().Where(l => l.StartsWith("layer=1102 ") && TextOf(l) != "OK").Select(TextOf).ToList();
                // The short word before the long one keeps a line of its own.
                Assert.Equal("Код:", lines[0]);
                // The pieces join with nothing between them. 45 sevens take 450 px, more than 312,
                // so the word is cut into pieces of at most 31 characters and none is dropped.
                Assert.Equal(code, string.Concat(lines.Skip(1)));
                Assert.All(lines, l => Assert.True(l.Length * 10 <= 312, l));
                Press(Keys.BlueButton);
                End(shown);
                // Back closes the host form once the dialog is gone.
                Press(Keys.Back);
            });
        }
    }
}
