/*
 * Checks the IP address and decimal input forms. The screen's own buttons and, for the address,
 * bytes posted as external keyboard events fill the field. The static Get method then returns the
 * parsed value on OK, or the value it was given when the entry is invalid or the form is left with
 * Back.
 */
using System.Text;
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;
using Xunit;
using static Tests.Gui.GuiHost;

namespace Tests.Gui
{
    public class InputFormTests
    {
        /// <summary>
        /// Each character goes in as its ASCII byte, one event per byte, so the text must be plain
        /// ASCII.
        /// </summary>
        private static void Type(string text)
        {
            foreach (var b in Encoding.ASCII.GetBytes(text))
                Application.PostEvent(new ExternalKeyboardEvent(b));
        }

        private static string AskAddress(HostForm host, string initial, string typed)
        {
            string result = null;
            var shown = Begin(() => result = IPAddressInputForm.GetIPAddress(host, "IP ВЕСОВ", initial));
            WaitForScreen(initial);
            WaitFocused(host, "5");
            Press(Keys.BlueButton); // the focused 5 replaces the shown address
            Type(typed);
            WaitForScreen("5" + typed);
            // From the 5 button, this path ends on OK, which the focus check confirms before it is
            // pressed.
            Press(Keys.Down, Keys.Down, Keys.Right, Keys.Right); // to OK
            WaitFocused(host, "OK");
            Press(Keys.BlueButton);
            End(shown);
            return result;
        }

        [Fact]
        public void AddressByButtonsAndExternalKeyboardInvalidGivesInitial()
        {
            Run(() => new HostForm(), host =>
            {
                Assert.Equal("5.1.20.3", AskAddress(host, "192.168.0.1", ".1.20.3"));
                // The field reads 555.1, which is not taken, so the initial address comes back.
                Assert.Equal("192.168.0.1", AskAddress(host, "192.168.0.1", "55.1"));
                Assert.Equal("192.168.0.1", AskAddress(host, "192.168.0.1", ".1.2")); // three parts only
                Press(Keys.Back);
            });
        }

        [Fact]
        public void DecimalIsEnteredOrTheGivenValueComesBack()
        {
            Run(() => new HostForm(), host =>
            {
                decimal result = 0;
                var shown = Begin(() => result = NumericInputForm.GetDecimal(host, "МИН. ВЕС", 1.25m));
                WaitForScreen("1.25");
                WaitFocused(host, "5");
                // After the 5 is entered, Down, Down, Right reach the decimal point from the 5
                // button.
                Press(Keys.BlueButton, Keys.Down, Keys.Down, Keys.Right, Keys.BlueButton); // 5 .
                WaitForScreen("5.");
                Press(Keys.Up, Keys.BlueButton); // 3
                WaitForScreen("5.3");
                Press(Keys.Down, Keys.Right, Keys.BlueButton); // OK
                End(shown);
                Assert.Equal(5.3m, result);

                shown = Begin(() => result = NumericInputForm.GetDecimal(host, "МИН. ВЕС", 1.25m));
                WaitForScreen("1.25");
                WaitFocused(host, "5");
                // Back leaves without OK, so GetDecimal returns the 1.25 it was given.
                Press(Keys.Back);
                End(shown);
                Assert.Equal(1.25m, result);
                Press(Keys.Back);
            });
        }
    }
}
