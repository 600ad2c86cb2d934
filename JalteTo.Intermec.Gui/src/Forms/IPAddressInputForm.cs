/*
 * Shows a numeric keypad form for typing an IPv4 address and returns the address the user
 * confirmed, or otherwise the starting value. On-screen buttons and external keyboard keys both
 * pass a short string to ButtonClickProc, which edits the text held in the label m_text. That
 * label is the only store of the typed text until OK copies it into m_resultText and closes the
 * form. GetIPAddress runs the form's loop, then GetIPAddressResult checks that copy and falls back
 * to the value the form was opened with.
 */
using System;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Primitives;

namespace JalteTo.Intermec.Gui.Forms
{
    public class IPAddressInputForm : Form
    {
        /// <summary>
        /// True until the first keystroke is handled. That keystroke replaces the shown starting
        /// value instead of appending to it, and every path through ButtonClickProc clears this
        /// flag.
        /// </summary>
        private bool m_firstInput = true;
        private Label m_text;
        private string m_initialValue;
        /// <summary>
        /// Set only by OK; it stays null if OK is never pressed, which GetIPAddressResult treats as
        /// a cancel.
        /// </summary>
        private string m_resultText;

        private IPAddressInputForm(string ipAddressString)
        {
            m_initialValue = ipAddressString;
        }

        protected override bool OnEvent(IEvent evt)
        {
            var keyboardEvent = evt as ExternalKeyboardEvent;
            if (keyboardEvent != null)
            {
                // The key byte is decoded as ASCII into a one-character string, so digits and '.'
                // match the on-screen button labels and a 'C' key acts as backspace. ASCII
                // decoding turns bytes above 127 into '?', which matches no action.
                var text = System.Text.Encoding.ASCII.GetString(new byte[] { keyboardEvent.Key });
                JalteTo.Logs.Logger.Trace("IPAddressInputForm key pressed: " + text);

                ButtonClickProc(text);
            }
            // Returns false for every event, including the key presses it handled.
            return false;
        }

        protected override void BuildLayout(FormLayoutBuilder builder)
        {
            // Builds a five-row grid: the display label across the top, then 7-8-9 with backspace,
            // 4-5-6 with clear, 1-2-3, and 0, '.', OK, with placeholders padding the edges. Every
            // button shares ButtonOnClick, so each button's Text is also the command
            // ButtonClickProc acts on; renaming a label changes what it does.
            builder.AddPlaceholder(1, 1, 1);
            m_text = builder.AddLabel(1, 2, 4);
            m_text.Text = m_initialValue;
            m_text.FontSize = 23;
            builder.AddPlaceholder(1, 6, 1);

            builder.AddPlaceholder(2, 1, 1);
            var btn7 = builder.AddButton(2, 2, 1);
            btn7.Text = "7";
            btn7.Click += ButtonOnClick;
            btn7.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btn8 = builder.AddButton(2, 3, 1);
            btn8.Text = "8";
            btn8.Click += ButtonOnClick;
            btn8.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btn9 = builder.AddButton(2, 4, 1);
            btn9.Text = "9";
            btn9.Click += ButtonOnClick;
            btn9.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btnBackspace = builder.AddButton(2, 5, 1);
            // Labelled "C" but acts as backspace, removing the last character.
            btnBackspace.Text = "C";
            btnBackspace.Click += ButtonOnClick;
            builder.AddPlaceholder(2, 6, 1);
            btnBackspace.HorizontalTextAlignment = HorizontalAlignment.Center;

            builder.AddPlaceholder(3, 1, 1);
            var btn4 = builder.AddButton(3, 2, 1);
            btn4.Text = "4";
            btn4.Click += ButtonOnClick;
            btn4.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btn5 = builder.AddButton(3, 3, 1);
            btn5.Text = "5";
            btn5.Click += ButtonOnClick;
            // The middle key starts with focus.
            btn5.SetFocus();
            btn5.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btn6 = builder.AddButton(3, 4, 1);
            btn6.Text = "6";
            btn6.Click += ButtonOnClick;
            btn6.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btnClear = builder.AddButton(3, 5, 1);
            btnClear.Text = "Ce";
            btnClear.Click += ButtonOnClick;
            btnClear.HorizontalTextAlignment = HorizontalAlignment.Center;
            builder.AddPlaceholder(3, 6, 1);

            builder.AddPlaceholder(4, 1, 1);
            var btn1 = builder.AddButton(4, 2, 1);
            btn1.Text = "1";
            btn1.Click += ButtonOnClick;
            btn1.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btn2 = builder.AddButton(4, 3, 1);
            btn2.Text = "2";
            btn2.Click += ButtonOnClick;
            btn2.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btn3 = builder.AddButton(4, 4, 1);
            btn3.Text = "3";
            btn3.Click += ButtonOnClick;
            btn3.HorizontalTextAlignment = HorizontalAlignment.Center;
            builder.AddPlaceholder(4, 5, 1);
            builder.AddPlaceholder(4, 6, 1);

            var btn0 = builder.AddButton(5, 3, 1);
            btn0.Text = "0";
            btn0.Click += ButtonOnClick;
            btn0.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btnDot = builder.AddButton(5, 4, 1);
            btnDot.Text = ".";
            btnDot.Click += ButtonOnClick;
            btnDot.HorizontalTextAlignment = HorizontalAlignment.Center;
            var btnOk = builder.AddButton(5, 5, 1);
            btnOk.Text = "OK";
            btnOk.Click += ButtonOnClick;
            btnOk.HorizontalTextAlignment = HorizontalAlignment.Center;
            builder.AddPlaceholder(5, 6, 1);
        }

        private void ButtonClickProc(string text)
        {
            var initText = m_text.Text;
            if (m_firstInput)
            {
                initText = string.Empty;
            }
            if (char.IsDigit(text, 0) || text == ".")
            {
                // Appends with no format check, so any run of digits and dots can be built here;
                // it is validated only in GetIPAddressResult.
                initText += text;
                m_firstInput = false;
            }
            else
            {
                switch (text)
                {
                    case "Ce":
                        initText = string.Empty;
                        break;
                    case "C":
                        if (!string.IsNullOrEmpty(initText))
                            initText = initText.Remove(initText.Length - 1, 1);
                        break;
                    case "OK":
                        // Stores the text as it stands. On the first keystroke that text is empty,
                        // so GetIPAddressResult falls back to the starting value. Execution
                        // continues after Close and still refreshes the label below.
                        m_resultText = initText;
                        Close();
                        break;
                }
            }

            if (string.IsNullOrEmpty(initText))
            {
                m_text.Text = "";
                m_firstInput = false;
                return;
            }

            m_text.Text = initText;
        }

        private void ButtonOnClick(object sender, EventArgs e)
        {
            // The cast relies on this handler being attached only to Button instances, as
            // BuildLayout does.
            var btnText = ((Button) sender).Text;

            ButtonClickProc(btnText);
        }

        /// <summary>
        /// Отображает форму ввода IP адреса
        /// </summary>
        /// <returns>IP адрес</returns>
        public static string GetIPAddress(ICanvasProvider owner, string caption, string ipAddress)
        {
            // The result is read only after ExecLoop returns, and the owner is then asked to
            // Update its canvas.
            var form = new IPAddressInputForm(ipAddress) {Caption = caption};
            Application.ExecLoop(form);

            owner.Update();

            return form.GetIPAddressResult();
        }

        private string GetIPAddressResult()
        {
            // Cancelling, or confirming empty text, returns the value the form was opened with, as
            // does anything but a full dotted-quad address.
            if (string.IsNullOrEmpty(m_resultText))
            {
                return m_initialValue;
            }

            System.Net.IPAddress result;
            // TryParse also accepts shorter forms such as "10.1", so the text must also split into
            // exactly four parts. For example, "192.168.1" parses but has three parts and yields
            // the starting value.
            return System.Net.IPAddress.TryParse(m_resultText, out result) && m_resultText.Split('.').Length == 4 ? m_resultText : m_initialValue;
        }
    }
}
