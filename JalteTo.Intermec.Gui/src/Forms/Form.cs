/*
 * Base for full-screen forms that lay out controls on a grid and move focus between them with
 * arrow keys. A subclass fills BuildLayout through FormLayoutBuilder. Init draws the background
 * and caption, calls BuildLayout, sizes each control from its row, column and span, and focuses
 * the first focusable control if none has focus. Process passes each event through the OnEvent and
 * OnInputEvent hooks before ProcessInputEvent, which lets the focused control act first and
 * otherwise moves focus or closes. Close asks OnClosing and exits the loop, and CleanUp calls
 * OnClosed and then disposes the drawn items and the form's own canvas.
 */
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Primitives;
using JalteTo.Logs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalteTo.Intermec.Gui.Forms
{
    public abstract class Form : IEventHandler, ICanvasProvider
    {
        /// <summary>
        /// Each call records a FormItem in the order added, which is also the order used for the
        /// initial focus. Rows and columns count from 1, because Init places items at (value - 1)
        /// times the cell size.
        /// </summary>
        public class FormLayoutBuilder
        {
            private readonly Form m_form;

            public FormLayoutBuilder(Form form)
            {
                m_form = form;
            }

            public Button AddButton(int row, int column, int columnSpan)
            {
                var button = new Button(m_form);
                m_form.m_formItems.Add(new FormItem(button, row, column, columnSpan));
                return button;
            }

            public Label AddLabel(int row, int column, int columnSpan)
            {
                var label = new Label(m_form);
                m_form.m_formItems.Add(new FormItem(label, row, column, columnSpan));
                return label;
            }

            /// <summary>
            /// Fills cells with a Placeholder control, which still counts when Init works out the
            /// number of columns.
            /// </summary>
            public void AddPlaceholder(int row, int column, int columnSpan)
            {
                m_form.m_formItems.Add(new FormItem(new Placeholder(m_form), row, column, columnSpan));
            }
        }

        /// <summary>
        /// Padding offsets items from the left and top edges and is taken off each cell's width and
        /// height.
        /// </summary>
        private const int Padding = 5;
        private const int Spacing = 5;

        public const int RowHeight = 40;
        public const int HeaderSize = 35;
        public const int DefaultLayer = 100;

        private readonly List<FormItem> m_formItems = new List<FormItem>();
        /// <summary>
        /// The focusable items in layout order, fixed by Init. Every focus search and move looks
        /// only at these.
        /// </summary>
        private List<FormItem> m_focusableControls;

        private string m_caption;

        private Rectangle m_background;
        private TextBlock m_textCaption;
        private EventLoop m_eventLoop;

        /// <summary>
        /// Each form creates its own canvas along with the form and disposes it in CleanUp.
        /// </summary>
        private readonly Canvas m_canvas = Application.CreateCanvas();

        protected abstract void BuildLayout(FormLayoutBuilder builder);

        public Canvas Canvas
        {
            get { return m_canvas; }
        }

        public EventLoop EventLoop
        {
            get { return m_eventLoop; }
        }

        public string Caption
        {
            get
            {
                return m_caption;
            }
            // Before Init creates the caption block, the value is only stored, and Init then draws
            // it.
            set
            {
                m_caption = value;
                if (m_textCaption != null)
                {
                    m_textCaption.Text = value;
                }
            }
        }

        public void Tick()
        {
            m_canvas.Render();
        }

        /// <summary>
        /// OnEvent sees every event first and can stop it. For input events, OnInputEvent comes
        /// next, and the default handling runs only when both hooks return false.
        /// </summary>
        public void Process(IEvent evt)
        {
            if (OnEvent(evt))
            {
                return;
            }
            var inputEvent = evt as InputEvent;
            if (inputEvent != null && !OnInputEvent(inputEvent))
            {
                ProcessInputEvent(inputEvent);
            }
        }

        /// <summary>
        /// The column count is the largest starting column, and the area under the header is split
        /// into five equal rows. On a 240x320 canvas with two columns, cells are 120 by 57, so an
        /// item at row 2, column 2, span 1 is 115x52 at (125, 97).
        /// </summary>
        public void Init(EventLoop loop)
        {
            m_eventLoop = loop;
            m_background = m_canvas.CreateRectangle();
            // Layer 99 is one below the caption's 100 and two below the controls' 101.
            m_background.Layer = 99;
            m_background.Move(0, 0);
            m_background.Resize(m_canvas.Width, m_canvas.Height);
            m_background.Color = Color.Black;
            m_background.Show();

            m_textCaption = m_canvas.CreateTextBlock(m_caption, 22);
            m_textCaption.Move(Padding, Padding);
            m_textCaption.Resize(m_canvas.Width - (Padding * 2), Form.HeaderSize - Padding);
            m_textCaption.Layer = DefaultLayer;
            m_textCaption.Color = Color.Green;
            m_textCaption.Show();

            BuildLayout(new FormLayoutBuilder(this));

            int cols = m_formItems.Max(x => x.Column);

            int columnWidth = Canvas.Width / cols;
            int rowHeight = (Canvas.Height - HeaderSize) / 5;

            Logger.Trace($"columnsCount: {cols}, columnWidth: {columnWidth}");

            foreach (var item in m_formItems)
            {
                item.Control.Size = new Size(columnWidth * item.ColumnSpan - Padding, rowHeight - Padding);
                item.Control.Location = new Point(Padding + columnWidth * (item.Column - 1), Padding + HeaderSize + ((item.Row - 1) * rowHeight));
                Logger.Trace($"w:{item.Control.Size.Width} h:{item.Control.Size.Height} x:{item.Control.Location.X} y:{item.Control.Location.Y}");
                item.Control.Layer = DefaultLayer + 1;
                item.Control.Visible = true;
            }

            m_focusableControls = m_formItems.Where(x => x.Control is FocusableControl).ToList();
            // Focus already set during BuildLayout is kept. Otherwise the first focusable item
            // added gets it, and a form with none has no focus.
            if (!m_focusableControls.Exists(x => x.GetControl<FocusableControl>().Focused))
            {
                var focus = m_focusableControls.FirstOrDefault();
                focus?.GetControl<FocusableControl>().SetFocus();
            }
            m_canvas.Update();
        }

        /// <summary>
        /// OnClosed runs before anything is disposed, so overrides can still read the controls.
        /// </summary>
        public void CleanUp()
        {
            OnClosed();
            m_formItems.Select(x => x.Control).ToList().ForEach(x => x.Dispose());
            m_background.Dispose();
            m_textCaption.Dispose();
            m_canvas.Dispose();
        }

        /// <summary>
        /// Init must have stored the loop first. An OnClosing override that returns false cancels
        /// the close, and the loop keeps running.
        /// </summary>
        public void Close()
        {
            if (m_eventLoop == null)
            {
                throw new InvalidOperationException("Form not associated with event loop");
            }
            if (!OnClosing())
            {
                return;
            }
            m_eventLoop.Exit();
        }

        public void Show()
        {
            Application.ExecLoop(this);
        }

        public void Update()
        {
            Logger.Trace("Form.update");
            m_canvas.Update();
        }

        public void Invalidate()
        {
            m_canvas.Invalidate();
        }

        protected virtual bool OnClosing()
        {
            return true;
        }

        protected virtual void OnClosed()
        {
        }

        protected virtual bool OnInputEvent(InputEvent evt)
        {
            return false;
        }

        protected virtual bool OnEvent(IEvent evt)
        {
            return false;
        }

        /// <summary>
        /// Returns the first focusable item in the row whose span covers col, meaning Column &lt;=
        /// col &lt;= Column + ColumnSpan - 1. An item at column 2 with span 2 answers for columns 2
        /// and 3. Returns null when nothing covers col.
        /// </summary>
        private FocusableControl FindControl(int row, int col)
        {
            Logger.Trace($"FindControl {row} {col}");

            var item = m_focusableControls.FirstOrDefault(x => x.Row == row && x.Column <= col && !(col > x.Column + (x.ColumnSpan - 1)));
            if (item != null)
            {
                Logger.Trace($"Finded control row: {item.Row} col: {item.Column} col+span: {item.Column + item.ColumnSpan}");
            }
            return item?.GetControl<FocusableControl>();
        }

        /// <summary>
        /// The focused item gets the input first. Otherwise only key-up events act: Back goes
        /// through Close, and an arrow clears the current focus and searches the grid for the next
        /// control. Down and Up return as soon as they set focus.
        /// </summary>
        private void ProcessInputEvent(InputEvent inputEvent)
        {
            var focused = m_focusableControls.FirstOrDefault(x => x.GetControl<FocusableControl>().Focused);

            if (focused != null && focused.Control.OnInputEvent(inputEvent))
            {
                return;
            }

            var keyUpEvent = inputEvent as KeyUpEvent;
            if (keyUpEvent != null)
            {
                switch (keyUpEvent.Key)
                {
                    case Keys.Back:
                        Close();
                        break;

                    case Keys.Right:
                        {
                            focused?.GetControl<FocusableControl>().ResetFocus();
                            if (m_focusableControls.Count > 0)
                            {
                                // The target is the column just past the focused control's span,
                                // clamped to the row's last starting column. With no focus, it is
                                // column 1 of the top row. For example, a control at column 1 with
                                // span 2, in a row whose columns are 1 and 3, moves to column 3.
                                int column = focused?.Column ?? 0;
                                var row = focused?.Row ?? m_focusableControls.Min(x => x.Row);
                                var maxCol = m_focusableControls.Where(x => x.Row == row).Max(x => x.Column);
                                column = Math.Min(maxCol, column + (focused?.ColumnSpan - 1 ?? 0) + 1);
                                FindControl(row, column)?.SetFocus();
                            }
                        }
                        break;

                    case Keys.Down:
                        {
                            focused?.GetControl<FocusableControl>().ResetFocus();
                            if (m_focusableControls.Count > 0)
                            {
                                // With no focus, row 0 becomes 1 and column 1 is used. Rows below
                                // are scanned until one has a control covering the same column. On
                                // the last row, the only row searched is the current one, so focus
                                // returns to the same control.
                                int column = focused?.Column ?? 1;
                                int row = focused?.Row ?? 0;
                                int maxRow = m_focusableControls.Max(x => x.Row);
                                row = Math.Min(maxRow, row + 1);
                                for (; row <= maxRow; row++)
                                {
                                    var ctrl = FindControl(row, column);
                                    if (ctrl != null)
                                    {
                                        ctrl.SetFocus();
                                        return;
                                    }
                                }
                            }
                        }
                        break;

                    case Keys.Left:
                        {
                            focused?.GetControl<FocusableControl>().ResetFocus();
                            if (m_focusableControls.Count > 0)
                            {
                                int column = focused?.Column ?? 1;
                                int row = focused?.Row ?? m_focusableControls.Min(x => x.Row);
                                // The int? cast makes Min give null for a row with no focusable
                                // items, and column 1 is used instead.
                                int minCol = m_focusableControls.Where(x => x.Row == row).Min(x => (int?)x.Column) ?? 1;
                                // Left moves to the column just before the control's start,
                                // clamped to the row's first column.
                                column = Math.Max(minCol, column - 1);
                                FindControl(row, column)?.SetFocus();
                            }
                        }
                        break;

                    case Keys.Up:
                        {
                            focused?.GetControl<FocusableControl>().ResetFocus();
                            if (m_focusableControls.Count > 0)
                            {
                                // Mirrors Down, scanning upward from the row above. On the top
                                // row, only the current row is searched. With no focus, the scan
                                // starts from the top row.
                                int column = focused?.Column ?? 1;
                                int row = focused?.Row ?? 1;
                                int minRow = m_focusableControls.Min(x => x.Row);
                                row = Math.Max(minRow, row - 1);
                                for (; row >= minRow; row--)
                                {
                                    var ctrl = FindControl(row, column);
                                    if (ctrl != null)
                                    {
                                        ctrl.SetFocus();
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }

                // A key that finds no control to move to leaves the focus where it was.
                if (focused != null && !m_focusableControls.Exists(x => x.GetControl<FocusableControl>().Focused))
                {
                    focused.GetControl<FocusableControl>().SetFocus();
                }
            }
        }
    }
}
