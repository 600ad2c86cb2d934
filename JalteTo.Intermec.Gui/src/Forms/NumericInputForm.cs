/*
 * Edits a decimal number as text on a keypad and returns it parsed once the form closes.
 * GetDecimal builds the form around a starting value and runs its loop with Application.ExecLoop
 * until the OK key calls Close, then parses the text the OK click stored. BuildLayout fills a grid
 * from the key table, and ButtonOnClick turns each click into an edit of the label's text. If the
 * form closes without OK, the stored text stays null, the parse fails and the starting value is
 * returned.
 */
using System;
using System.Globalization;
using JalteTo.Intermec.Gui.Controls;

namespace JalteTo.Intermec.Gui.Forms
{
    /// <summary>
    /// Modal keypad form that edits a decimal number, laid out like IPAddressInputForm: the first
    /// key replaces the shown value, C removes the last character, Ce clears, OK confirms.
    /// </summary>
    public class NumericInputForm : Form
    {
        /// <summary>
        /// "." is the decimal separator whatever the system culture.
        /// </summary>
        public static NumberFormatInfo FormatInfo { get; } = new NumberFormatInfo { NumberDecimalSeparator = "." };

        /// <summary>
        /// The pad from row 2 on, columns 2 to 5; null leaves a placeholder.
        /// </summary>
        private static readonly string[][] mS_keys =
        {
            new[] { "7", "8", "9", "C" },
            new[] { "4", "5", "6", "Ce" },
            new[] { "1", "2", "3", null },
            new[] { null, "0", ".", "OK" }
        };

        /// <summary>
        /// Cleared by the first click of any key, so that click starts from empty text: with 12.5
        /// shown, pressing 7 gives "7", and pressing C or OK first gives an empty string.
        /// </summary>
        private bool m_firstInput = true;
        private Label m_text;
        private readonly decimal m_initialValue;
        /// <summary>
        /// Stays null unless OK is clicked; GetDecimal reads it after the loop ends.
        /// </summary>
        private string m_resultText;

        private NumericInputForm(decimal value)
        {
            m_initialValue = value;
        }

        protected override void BuildLayout(FormLayoutBuilder builder)
        {
            // Row 1 puts the value label between placeholders in columns 1 and 6, which frame the
            // key columns 2 to 5 of the rows below.
            builder.AddPlaceholder(1, 1, 1);
            m_text = builder.AddLabel(1, 2, 4);
            m_text.Text = m_initialValue.ToString(FormatInfo);
            m_text.FontSize = 23;
            builder.AddPlaceholder(1, 6, 1);

            for (var row = 0; row < mS_keys.Length; row++)
            {
                builder.AddPlaceholder(row + 2, 1, 1);
                for (var column = 0; column < mS_keys[row].Length; column++)
                {
                    var key = mS_keys[row][column];
                    if (key == null)
                    {
                        builder.AddPlaceholder(row + 2, column + 2, 1);
                        continue;
                    }
                    var button = builder.AddButton(row + 2, column + 2, 1);
                    button.Text = key;
                    button.Click += ButtonOnClick;
                    button.HorizontalTextAlignment = HorizontalAlignment.Center;
                    // The middle key gets the initial focus.
                    if (key == "5")
                        button.SetFocus();
                }
                builder.AddPlaceholder(row + 2, 6, 1);
            }
        }

        private void ButtonOnClick(object sender, EventArgs e)
        {
            var key = ((Button)sender).Text;
            var text = m_firstInput ? string.Empty : m_text.Text;
            m_firstInput = false;
            switch (key)
            {
                case "Ce":
                    text = string.Empty;
                    break;
                case "C":
                    if (text.Length > 0)
                        text = text.Remove(text.Length - 1, 1);
                    break;
                // The stored text is not checked here: "1.2.3" can be confirmed, fails the parse
                // and gives back the starting value.
                case "OK":
                    m_resultText = text;
                    Close();
                    break;
                default:
                    text += key;
                    break;
            }
            m_text.Text = text;
        }

        /// <summary>
        /// Отображает форму ввода числа
        /// </summary>
        /// <returns>Введённое число, или value, если число не введено</returns>
        public static decimal GetDecimal(ICanvasProvider owner, string caption, decimal value)
        {
            var form = new NumericInputForm(value) { Caption = caption };
            Application.ExecLoop(form);

            owner.Update();

            decimal result;
            // AllowDecimalPoint admits no sign, so a negative value cannot come back from typed
            // text; any failed parse falls back to value.
            return decimal.TryParse(form.m_resultText, NumberStyles.AllowDecimalPoint, FormatInfo, out result) ? result : value;
        }
    }
}
