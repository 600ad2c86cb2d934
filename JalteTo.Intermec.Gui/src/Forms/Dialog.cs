/*
 * Shows a modal message box centred on an owner's canvas and reports which button ended it.
 * ShowDialog builds the dialog, and the constructor fits the text into lines and fixes the box
 * size and position. ShowDialog then passes the dialog to Application.ExecLoop. Init draws the
 * border, the text lines and one or two buttons, and Process moves focus between the buttons. A
 * button click, or Back, exits the loop, and ShowDialog returns the result field that the click
 * handlers set. CleanUp disposes what Init drew but leaves the borrowed canvas alone.
 */
using System;
using System.Linq;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Primitives;
using JalteTo.Intermec.Gui.Utils;
using JalteTo.Logs;

namespace JalteTo.Intermec.Gui.Forms
{
    /// <summary>
    /// Canvas, Invalidate and Update only forward to the canvas it was given, so an owner and its
    /// dialog share one drawing surface.
    /// </summary>
    public class Dialog : IEventHandler, ICanvasProvider
    {
        private readonly string m_text;
        private readonly DialogButtons m_buttons;
        private readonly Canvas m_canvas;
        /// <summary>
        /// Set by Init. The click handlers and the Back key call Exit on it, so they depend on Init
        /// having run first.
        /// </summary>
        private EventLoop m_eventLoop;

        /// <summary>
        /// Top-left corner and outer size of the whole box in canvas pixels, fixed by the
        /// constructor and used by Init to place every drawn item.
        /// </summary>
        private int m_x;
        private int m_y;

        private int m_width;
        private int m_height;

        private Rectangle m_backRectangle;
        private Rectangle m_foreRectangle;

        private TextBlock[] m_textBlocks;

        private Button m_firstButton;
        private Button m_secondButton;

        /// <summary>
        /// Always one of the two buttons. Process gives it input before anything else, and arrow
        /// keys swap it.
        /// </summary>
        private Button m_focusedButton;

        /// <summary>
        /// Value returned by ShowDialog. It starts at the constructor's default and changes only
        /// when a button is clicked.
        /// </summary>
        private DialogResult m_result;

        /// <summary>
        /// One fitted line of text and its pixel size as measured by TextSizeHint at the chosen
        /// font.
        /// </summary>
        private class LineItem
        {
            public string Text { get; set; }
            public Size Size { get; set; }
        }

        /// <summary>
        /// Output of FitText: the font size it settled on and the lines laid out at that size.
        /// </summary>
        private class FitTextInfo
        {
            public int FontSize { get; set; }
            public System.Collections.Generic.List<LineItem> LineItems { get; set; }
        }

        private readonly FitTextInfo m_fitTextInfo;

        /// <summary>
        /// Pixel sizes: the button strip is 25 high, the red border is 2 wide and the text sits 2
        /// further in, so each side takes 4 pixels before text starts.
        /// </summary>
        private const int ButtonHeight = 25;
        private const int ButtonFontSize = 14;
        private const int BorderSize = 2;
        private const int TextMargin = 2;

        /// <summary>
        /// Inner limits leave 8 pixels across and 35 down for borders, margins and the button
        /// strip. The box is as wide as the widest fitted line, but at least 110 for one button or
        /// 220 for two, and as tall as the summed line heights. For example, a 240x320 canvas with
        /// one button, a widest line of 150 and three 20-pixel lines gives a 158x95 box at (41,
        /// 112), because the int cast drops the half pixel of 112.5.
        /// </summary>
        private Dialog(Canvas canvas, string text, DialogButtons buttons)
        {
            m_text = text;
            m_buttons = buttons;

            m_canvas = canvas;

            var dialogMaxWidth = m_canvas.Width - ((BorderSize + TextMargin) << 1);
            var dialogMaxHeight = m_canvas.Height - (ButtonHeight + BorderSize + ((BorderSize + TextMargin) << 1));

            m_fitTextInfo = FitText(text, dialogMaxWidth, dialogMaxHeight);

            // 100 and 210 are the button group widths used in Init, with 10 added on top.
            var dialogWidth = Math.Max((buttons == DialogButtons.Ok ? 100 : 210) + 10, System.Linq.Enumerable.Max(m_fitTextInfo.LineItems,
                x => x.Size.Width));

            var dialogHeight = System.Linq.Enumerable.Sum(m_fitTextInfo.LineItems, x => x.Size.Height);

            m_width = dialogWidth + ((BorderSize + TextMargin) << 1);
            m_height = dialogHeight + (ButtonHeight + BorderSize + ((BorderSize + TextMargin) << 1));

            m_x = (int) ((m_canvas.Width * 0.5) - (m_width * 0.5));
            m_y = (int) ((m_canvas.Height * 0.5) - (m_height * 0.5));

            // This is the result when the loop exits without a click, for example on Back: Cancel
            // for OkCancel, and Ok for the other kinds.
            m_result = buttons == DialogButtons.OkCancel ? DialogResult.Cancel : DialogResult.Ok;
        }

        public Canvas Canvas
        {
            get { return m_canvas; }
        }

        /// <summary>
        /// The null checks let it run on whatever Init managed to create: an Ok dialog has no
        /// second button, and Init can throw at its switch. The canvas is not disposed because it
        /// belongs to the owner passed to ShowDialog.
        /// </summary>
        public void CleanUp()
        {
            m_firstButton?.Dispose();
            m_secondButton?.Dispose();
            m_backRectangle?.Dispose();
            m_foreRectangle?.Dispose();
            if (m_textBlocks != null)
            {
                foreach (var textBlock in m_textBlocks)
                {
                    textBlock.Dispose();
                }
            }
        }

        /// <summary>
        /// Tries font sizes 18, 16, 14 and 13 in turn and keeps the first size at which every line
        /// fits the height. If none fits, the size-13 attempt stands, holding only the lines that
        /// fitted. Each size restarts from the original lines, kept on a stack with the first line
        /// on top, so a too-wide line can be swapped for its unplaced rest and measured again.
        /// </summary>
        private FitTextInfo FitText(string text, int dialogMaxWidth, int dialogMaxHeight)
        {
            var lines = text.Replace("\r", "").Split('\n');

            FitTextInfo fitInfo = new FitTextInfo()
            {
                LineItems = new System.Collections.Generic.List<LineItem>()
            };

            int[] fontSizes = { 18, 16, 14, 13 };
            foreach (int fontSize in fontSizes)
            {
                fitInfo.FontSize = fontSize;
                System.Collections.Generic.Stack<string> linesStack = new System.Collections.Generic.Stack<string>();

                foreach (var line in lines.Reverse())
                {
                    linesStack.Push(line);
                }
                int currentDialogHeight = 0;
                fitInfo.LineItems.Clear();

                while (linesStack.Count > 0)
                {
                    string lineText = linesStack.Peek();
                    int width;
                    int height;
                    TextSizeHint.GetHint(TextBlock.DefaultFontName, fontSize, lineText, out width, out height);
                    // The height of the whole source line is added before any wrapping. The line
                    // that crosses the limit is not placed, and this size fails.
                    currentDialogHeight += height;
                    if (currentDialogHeight > dialogMaxHeight)
                    {
                        break;
                    }

                    if (width > dialogMaxWidth)
                    {
                        var startIdx = lineText.Length - 1;
                        var idx = -1;

                        string currentText = string.Empty;
                        int currentWidth = width;
                        int currentHeight = 0;

                        // Word wrap cuts at the last space, then at each earlier space, until the
                        // part before the cut fits. For "alpha beta gamma" the first cut at index
                        // 10 gives "alpha beta". If that is still too wide, the next cut gives
                        // "alpha", and "beta gamma" replaces the line on the stack.
                        while (currentWidth > dialogMaxWidth)
                        {
                            idx = lineText.LastIndexOf(' ', startIdx);
                            if (idx == -1)
                            {
                                // No space left to break at: the line is cut by characters below.
                                break;
                            }

                            currentText = lineText.Substring(0, idx);
                            TextSizeHint.GetHint(TextBlock.DefaultFontName, fontSize, currentText, out currentWidth,
                                out currentHeight);

                            // Searching from just before the previous cut finds the next space to
                            // its left.
                            startIdx = idx - 1;
                        }

                        // The remainder starts after the cut space, so that space appears in
                        // neither piece.
                        if (idx != -1)
                        {
                            var newText = lineText.Substring(idx + 1);
                            linesStack.Pop();
                            linesStack.Push(newText);
                        }
                        else
                        {
                            // With no space that brings it within the width, the line is cut at
                            // its longest start that fits (one character at least), and the rest
                            // goes back on the stack.
                            var length = lineText.Length;
                            do
                            {
                                // Each pass drops one more character from the end and measures
                                // again, starting one short of the whole line.
                                currentText = lineText.Substring(0, --length);
                                TextSizeHint.GetHint(TextBlock.DefaultFontName, fontSize, currentText, out currentWidth,
                                    out currentHeight);
                            } while (currentWidth > dialogMaxWidth && length > 1);
                            linesStack.Pop();
                            linesStack.Push(lineText.Substring(length));
                        }

                        // The start that fits becomes a placed line with its own measured size,
                        // and the rest waits on the stack for the next pass.
                        fitInfo.LineItems.Add(new LineItem()
                        {
                            Text = currentText,
                            Size = new Size(currentWidth, currentHeight)
                        });
                    }
                    else
                    {
                        linesStack.Pop();
                        fitInfo.LineItems.Add(new LineItem()
                        {
                            Text = lineText,
                            Size = new Size(width, height)
                        });
                    }
                }

                // An empty stack means every line was placed, so this size is kept. Otherwise the
                // next smaller size is tried.
                if (linesStack.Count == 0)
                {
                    break;
                }
            }

            Logger.Trace($"Fitting result fontSize={fitInfo.FontSize}, linesCount={fitInfo.LineItems.Count}");

            return fitInfo;
        }

        /// <summary>
        /// Draws a red rectangle on layer 1100, then a black one inset by 2 pixels on layer 1101,
        /// which leaves a 2-pixel red frame. The text lines and buttons follow on higher layers,
        /// and the canvas is updated once everything is placed.
        /// </summary>
        public void Init(EventLoop loop)
        {
            m_eventLoop = loop;

            m_backRectangle = m_canvas.CreateRectangle();
            m_backRectangle.Move(m_x, m_y);
            m_backRectangle.Resize(m_width, m_height);
            m_backRectangle.Color = Color.Red;
            m_backRectangle.Layer = 1100;
            m_backRectangle.Show();

            m_foreRectangle = m_canvas.CreateRectangle();
            m_foreRectangle.Move(m_x + BorderSize, m_y + BorderSize);
            m_foreRectangle.Resize(m_width - (BorderSize << 1), m_height - (BorderSize << 1));
            m_foreRectangle.Color = Color.Black;
            m_foreRectangle.Layer = 1101;
            m_foreRectangle.Show();

            m_textBlocks = System.Linq.Enumerable.Range(0, m_fitTextInfo.LineItems.Count)
                .Select(idx =>
                {
                    var fitItem = m_fitTextInfo.LineItems[idx];

                    var textBlock = m_canvas.CreateTextBlock(fitItem.Text, m_fitTextInfo.FontSize);
                    // Each line goes its index times its own height below the text start, which
                    // lies inside the border and margin.
                    textBlock.Move(m_x + BorderSize + TextMargin, m_y + BorderSize + TextMargin + (idx * fitItem.Size.Height));
                    // m_width - 8 is the inner text width, matching the 8 pixels the constructor
                    // took off.
                    textBlock.Resize(m_width - 8, fitItem.Size.Height);
                    textBlock.Layer = 1102;
                    textBlock.Show();

                    return textBlock;
                })
                .ToArray();

            switch (m_buttons)
            {
                case DialogButtons.Ok:
                    m_firstButton = new Button(this);
                    m_firstButton.Text = "OK";
                    break;
                case DialogButtons.YesNo:
                    m_secondButton = new Button(this);
                    m_secondButton.Text = "НЕТ";
                    m_firstButton = new Button(this);
                    m_firstButton.Text = "ДА";
                    break;
                case DialogButtons.OkCancel:
                    m_firstButton = new Button(this);
                    m_firstButton.Text = "ДА";
                    m_secondButton = new Button(this);
                    m_secondButton.Text = "ОТМЕНА";
                    break;
                default:
                    // Any other DialogButtons value throws here, after the rectangles and text
                    // blocks have already been created.
                    throw new ArgumentOutOfRangeException();
            }

            // The group is one 100-pixel button, or two buttons with a 5-pixel gap widened to 210,
            // and marginLeft centres it in the box. For a 220-wide box at x 10: 10 + 110 - 105 =
            // 15.
            var width = (m_buttons == DialogButtons.Ok ? 100 : 210);
            var marginLeft = m_x + ((m_width / 2) - (width / 2));

            m_firstButton.Size = new Size(100, ButtonHeight);
            // Bottom edge of the box, less the button height and 4 pixels.
            m_firstButton.Location = new Point(marginLeft, m_y + m_height - m_firstButton.Size.Height - (BorderSize << 1));
            m_firstButton.Layer = 1102;
            m_firstButton.Visible = true;
            m_firstButton.Click += FirstButtonOnClick;
            m_firstButton.HorizontalTextAlignment = HorizontalAlignment.Center;

            if (m_secondButton != null)
            {
                m_secondButton.Size = new Size(100, ButtonHeight);
                m_secondButton.Location = new Point(marginLeft + m_firstButton.Size.Width + 5, m_firstButton.Location.Y);
                m_secondButton.Layer = 2080;
                m_secondButton.Visible = true;
                m_secondButton.Click += SecondButtonOnClick;
                m_secondButton.HorizontalTextAlignment = HorizontalAlignment.Center;
            }

            m_firstButton.SetFocus();
            m_focusedButton = m_firstButton;

            m_canvas.Update();

            // Under the loop's lock, a Right then a Left press-and-release pair is queued. If the
            // focused button passes these keys on, each key-up swaps focus in Process, so with two
            // buttons focus goes to the second and comes back to the first.
            using (loop.Lock())
            {
                loop.QueueMessage(new KeyDownEvent(Keys.Right));
                loop.QueueMessage(new KeyUpEvent(Keys.Right));

                loop.QueueMessage(new KeyDownEvent(Keys.Left));
                loop.QueueMessage(new KeyUpEvent(Keys.Left));
            }
        }

        /// <summary>
        /// The first button means Yes for YesNo and Ok otherwise. Exiting the loop lets ShowDialog
        /// return this value.
        /// </summary>
        private void FirstButtonOnClick(object sender, EventArgs eventArgs)
        {
            if (m_buttons == DialogButtons.YesNo)
            {
                m_result = DialogResult.Yes;
            }
            else
            {
                m_result = DialogResult.Ok;
            }

            m_eventLoop.Exit();
        }

        /// <summary>
        /// The second button means No for YesNo and Cancel otherwise. Ok dialogs have no second
        /// button, so this handler is never attached for them.
        /// </summary>
        private void SecondButtonOnClick(object sender, EventArgs eventArgs)
        {
            if (m_buttons == DialogButtons.YesNo)
            {
                m_result = DialogResult.No;
            }
            else
            {
                m_result = DialogResult.Cancel;
            }

            m_eventLoop.Exit();
        }

        /// <summary>
        /// Non-input events are ignored. The focused button sees input first, and if it handles the
        /// input nothing else happens. An arrow key-up swaps focus only when a second button
        /// exists, and Back exits with the default result. Key-down events do nothing here.
        /// </summary>
        public void Process(IEvent evt)
        {
            var inputEvent = evt as InputEvent;
            if (inputEvent == null)
            {
                return;
            }

            if (m_focusedButton.OnInputEvent(inputEvent))
            {
                return;
            }

            var keyUpEvent = inputEvent as KeyUpEvent;
            if (keyUpEvent != null)
            {
                switch (keyUpEvent.Key)
                {
                    case Keys.Up:
                    case Keys.Down:
                    case Keys.Left:
                    case Keys.Right:
                        {
                            if (m_secondButton != null)
                            {
                                m_focusedButton.ResetFocus();
                                m_focusedButton = m_focusedButton == m_firstButton ? m_secondButton : m_firstButton;
                                m_focusedButton.SetFocus();
                            }
                        }
                        break;
                    case Keys.Back:
                        m_eventLoop.Exit();
                        break;
                }
            }
        }

        public void Tick()
        {
            m_canvas.Render();
        }

        /// <summary>
        /// Builds the dialog on the owner's canvas and runs it through Application.ExecLoop. When
        /// that returns, the owner updates its canvas and the stored result is returned.
        /// </summary>
        public static DialogResult ShowDialog(ICanvasProvider owner, string text, DialogButtons buttons)
        {
            var dialog = new Dialog(owner.Canvas, text, buttons);
            Application.ExecLoop(dialog);

            owner.Update();
            Logger.Trace("Dialog exited");

            return dialog.m_result;
        }

        public void Invalidate()
        {
            m_canvas.Invalidate();
        }

        public void Update()
        {
            m_canvas.Update();
        }
    }
}
