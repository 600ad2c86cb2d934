/*
 * Presents a scrollable full-screen list of objects on its own canvas and returns the one the user
 * confirms. Init, which must run before Process, Tick or CleanUp, draws the header and scroll bar,
 * wraps each object in a hidden ListViewFormItem button, selects an item and scrolls it into view.
 * Process turns key releases into single moves, page moves, mode switches, confirm or cancel,
 * while key presses only mark Up or Down as held so that Tick can auto-repeat the move. Selection
 * is an index shared by m_objects and m_items, and EnsureVisible and ScrollTo keep m_topPos and
 * the shown rows in step with it. Subclasses hook in through OnEvent and OnListViewItemClick, and
 * the static Show methods read SelectedObject once the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Primitives;

namespace JalteTo.Intermec.Gui.Forms
{
    public class ListViewForm: IEventHandler, ICanvasProvider
    {
        private readonly string m_caption;

        /// <summary>
        /// Init creates the items from this list in the same order, so m_selectedObjectIdx indexes
        /// both lists. The reference passed to the constructor is stored and exposed through Items.
        /// </summary>
        private List<object> m_objects;

        private EventLoop m_eventLoop;

        private Rectangle m_backgroundRect;
        private Rectangle m_headerRect;

        /// <summary>
        /// Up or Down must be held for more than this many ticks before Tick starts repeating the
        /// move once per tick.
        /// </summary>
        private const int TicksBeforeScroll = 10;

        /// <summary>
        /// Row pitch in pixels. Items are 35 pixels tall, which leaves a 5-pixel gap between rows.
        /// </summary>
        private const int ListViewFormItemHeight = 40;

        private Rectangle m_scrollBarBackRectangle;
        private Rectangle m_scrollBarForeRectangle;

        /// <summary>
        /// Scroll-bar thumb. Its height reflects the visible share of the list, and ScrollTo moves
        /// it.
        /// </summary>
        private Rectangle m_handleRectangle;

        private TextBlock m_textCaption;
        private List<ListViewFormItem> m_items;
        
        /// <summary>
        /// Rows shown by the last ScrollTo, kept so they can be hidden before the next slice is
        /// shown.
        /// </summary>
        private List<ListViewFormItem> m_visibleItems;
        
        /// <summary>
        /// -1 means no selection. SelectedObject then returns null, which the first Show overload
        /// treats as a cancel.
        /// </summary>
        private int m_selectedObjectIdx;

        /// <summary>
        /// Scroll offset in pixels from the first row, clamped by ScrollTo to the range 0 to
        /// maximumTop.
        /// </summary>
        private int m_topPos;

        private bool m_keyDownPressed;

        private bool m_keyUpPressed;

        /// <summary>
        /// Counts ticks while Up or Down is held, and resets once both are released.
        /// </summary>
        private int m_ticksOnKeyPressed;

        /// <summary>
        /// Number of whole rows that fit below the header; it is also the step for page moves.
        /// </summary>
        private int m_viewportCapacity;

        public Canvas Canvas
        {
            get { return m_canvas; }
        }

        private readonly Canvas m_canvas = Application.CreateCanvas();

        /// <summary>
        /// True after Right. Up and Down then move a page at a time and the scroll bar is drawn
        /// green; Left clears it.
        /// </summary>
        private bool m_scrollBarSelected;

        protected ListViewForm(string caption, List<object> objects, int selectedObjectIdx)
        {

            m_caption = caption;

            m_objects = objects;

            m_selectedObjectIdx = selectedObjectIdx;
        }

        protected bool MustSelect { get; set; }

        public List<object> Items
        {
            get { return m_objects; }
        }
        public object SelectedObject
        {
            get
            {
                if (m_selectedObjectIdx != -1)
                {
                    return m_objects[m_selectedObjectIdx];
                }

                return null;
            }

            protected set
            {
                if (value == null)
                {
                    m_selectedObjectIdx = -1;
                }
                else
                {
                    // An object that is not in the list gets -1 from IndexOf, so it reads back as
                    // null. Item focus is not moved here; only a redraw is requested.
                    m_selectedObjectIdx = m_objects.IndexOf(value);
                }

                Invalidate();
            }

        }

        /// <summary>
        /// Subclasses see every event first; returning true skips all built-in key handling for
        /// that event.
        /// </summary>
        protected virtual bool OnEvent(IEvent evt)
        {
            return false;
        }

        protected void Close()
        {
            // Clears the held-key flags first so that no held key keeps driving moves after the
            // loop is asked to exit.
            m_keyUpPressed = m_keyDownPressed = false;
            m_eventLoop.Exit();
        }

        public void Tick()
        {
            // Auto-repeat: on the 11th consecutive tick with a key held, and on each tick after
            // it, one move is made. The canvas is rendered on every tick regardless.
            if (m_keyDownPressed || m_keyUpPressed)
            {
                m_ticksOnKeyPressed++;
                if (m_ticksOnKeyPressed > TicksBeforeScroll)
                {
                    PressedScroll();
                }
            }
            else
            {
                m_ticksOnKeyPressed = 0;
            }

            m_canvas.Render();
        }

        private void PressedScroll()
        {
            // Mirrors the single-step handling of Up and Down in Process, including page moves in
            // scroll-bar mode.
            if (m_keyDownPressed)
            {
                if (m_scrollBarSelected)
                {
                    SelectNextPage();
                }
                else
                {
                    SelectNext();
                }
            }
            else
            {
                if (m_scrollBarSelected)
                {
                    SelectPreviousPage();
                }
                else
                {
                    SelectPrevious();
                }
            }
        }

        private void SelectNext()
        {
            if (m_selectedObjectIdx != -1)
            {
                // Focus is removed from the old row before the index changes, so only one item
                // shows focus.
                m_items[m_selectedObjectIdx].ResetFocus();
            }

            // With no selection the first item is chosen; otherwise the index stops at the last
            // item, e.g. index 9 of 10 items stays 9. Down-preferred scrolling puts a newly
            // revealed item on the bottom row.
            m_selectedObjectIdx = m_selectedObjectIdx == -1 ? 0 : Math.Min(m_selectedObjectIdx + 1, m_items.Count - 1);
            m_items[m_selectedObjectIdx].SetFocus();
            EnsureVisible(m_selectedObjectIdx,EnsureVisiblePreferPos.Down);
        }

        private void SelectPrevious()
        {
            if (m_selectedObjectIdx != -1)
            {
                m_items[m_selectedObjectIdx].ResetFocus();
            }

            // Stops at 0; with no selection the first item is also chosen.
            m_selectedObjectIdx = m_selectedObjectIdx == -1 ? 0 : Math.Max(m_selectedObjectIdx - 1, 0);
            m_items[m_selectedObjectIdx].SetFocus();
            
            EnsureVisible(m_selectedObjectIdx,EnsureVisiblePreferPos.Top);
        }

        public void Process(IEvent evt)
        {
            if (OnEvent(evt))
            {
                return;
            }
            
            var keyUpEvent = evt as KeyUpEvent;
            // An empty list has nothing to move to or confirm, so only Back acts on it.
            if (m_items.Count == 0 && keyUpEvent?.Key != Keys.Back)
            {
                return;
            }
            // Cancelling clears the selection before closing, so SelectedObject reads null. With
            // MustSelect set, Back matches none of the branches and is ignored.
            if (keyUpEvent?.Key == Keys.Back && !MustSelect)
            {
                m_selectedObjectIdx = -1;
                Close();
            }
            else if (keyUpEvent?.Key == Keys.Down)
            {
                // A key release makes one move and ends any auto-repeat. A short press therefore
                // moves once, and a long press repeats and then moves once more on release.
                m_keyUpPressed = m_keyDownPressed = false;
                if (m_scrollBarSelected)
                {
                    SelectNextPage();
                }
                else
                {
                    SelectNext();
                }
            }
            else if (keyUpEvent?.Key == Keys.Up)
            {
                m_keyUpPressed = m_keyDownPressed = false;
                if (m_scrollBarSelected)
                {
                    SelectPreviousPage();
                }
                else
                {
                    SelectPrevious();
                }
            }
            else if (keyUpEvent?.Key == Keys.Left)
            {
                // Left returns to item mode: focus goes back to the selected item and the scroll
                // bar turns white.
                m_keyUpPressed = m_keyDownPressed = false;
                if (m_selectedObjectIdx != -1)
                {
                    m_items[m_selectedObjectIdx].SetFocus();
                }
                m_scrollBarBackRectangle.Color = Color.White;
                m_handleRectangle.Color = Color.White;
                m_scrollBarSelected = false;
            }
            else if (keyUpEvent?.Key == Keys.Right)
            {
                // Right enters scroll-bar mode: focus is taken off the item and the bar is
                // coloured green.
                m_keyUpPressed = m_keyDownPressed = false;
                if (m_selectedObjectIdx != -1)
                {
                    m_items[m_selectedObjectIdx].ResetFocus();
                }
                m_scrollBarBackRectangle.Color = Color.Green;
                m_handleRectangle.Color = Color.Green;
                m_scrollBarSelected = true;
            }
            else if (keyUpEvent?.Key == Keys.BlueButton)
            {
                m_keyUpPressed = m_keyDownPressed = false;
                // OK confirms the current item; it assumes a selection exists.
                var currentItem = m_items[m_selectedObjectIdx];
                // If a subclass returns true, the form stays open and the row text is refreshed
                // from Data, picking up any change the handler made to the object. False, the base
                // behaviour, exits with the current item still selected so that Show returns it;
                // the held-key flags were already cleared above.
                if (OnListViewItemClick(currentItem.Data))
                {
                    currentItem.Text = currentItem.Data.ToString();

                    JalteTo.Logs.Logger.Trace("new list view item text " + currentItem.Text);

                    Invalidate();
                }
                else
                {
                    m_eventLoop.Exit();
                }
            }
            else if (evt is KeyDownEvent keyDownEvent && keyDownEvent.Key == Keys.Down)
            {
                // Key presses only mark a key as held. The move itself happens on release or
                // through Tick's auto-repeat.
                m_keyDownPressed = true;
                m_keyUpPressed = false;

            }
            else if (evt is KeyDownEvent keyDownEvent1 && keyDownEvent1.Key == Keys.Up)
            {
                m_keyDownPressed = false;
                m_keyUpPressed = true;
            }
        }

        protected virtual bool OnListViewItemClick(object o)
        {
            return false;
        }

        private void SelectPreviousPage()
        {
            // Moves the selection by a whole viewport without changing item focus, which is off in
            // scroll-bar mode. With 7 rows, page up from index 3 goes to 0. In both directions the
            // new index is scrolled to the top row.
            m_selectedObjectIdx = Math.Max(m_selectedObjectIdx - m_viewportCapacity, 0);
            EnsureVisible(m_selectedObjectIdx,EnsureVisiblePreferPos.Top);
        }

        private void SelectNextPage()
        {
            // Stops at the last item, e.g. with 7 rows, index 3 of 20 goes to 10 and index 15 goes
            // to 19.
            m_selectedObjectIdx = Math.Min(m_selectedObjectIdx + m_viewportCapacity , m_items.Count -1);
            EnsureVisible(m_selectedObjectIdx,EnsureVisiblePreferPos.Top);

        }

        public void Init(EventLoop loop)
        {
            // Kept for Close and for the confirm path in Process, so Init must run before either.
            m_eventLoop = loop;

            // Создаём прямоугольник, который служит фоном
            m_backgroundRect = m_canvas.CreateRectangle();
            m_backgroundRect.Move(0, 0);
            m_backgroundRect.Resize(m_canvas.Width, m_canvas.Height);
            m_backgroundRect.Layer = 101;
            m_backgroundRect.Color = Color.Black;
            m_backgroundRect.Show();

            // Создаём прямоугольник для шапки
            m_headerRect = m_canvas.CreateRectangle();
            m_headerRect.Move(0, 0);
            // Later layout reads the 34-pixel header height back through m_headerRect.Height, so
            // changing it here moves the list, viewport and scroll bar together.
            m_headerRect.Resize(m_canvas.Width, 34);
            m_headerRect.Layer = 1100;
            m_headerRect.Color = Color.Black;
            m_headerRect.Show();

            // Создаём текст из шапки
            m_textCaption = m_canvas.CreateTextBlock(m_caption, 22);
            m_textCaption.Move(5, 5);
            m_textCaption.Resize(m_headerRect.Width - 10, 30);
            m_textCaption.Layer = m_headerRect.Layer + 1;
            m_textCaption.Color = Color.Green;
            m_textCaption.Show();
            // Создаём задний прямоугольник полосы прокрутки
            m_scrollBarBackRectangle = m_canvas.CreateRectangle();
            // The bar sits in the right 25 pixels, from under the header to 5 pixels above the
            // bottom. The fore rectangle, inset by 1 pixel, leaves the back colour showing as its
            // border.
            m_scrollBarBackRectangle.Move(m_canvas.Width - 25, m_headerRect.Height);
            m_scrollBarBackRectangle.Resize(20, m_canvas.Height - m_headerRect.Height - 5);
            m_scrollBarBackRectangle.Color = Color.White;
            m_scrollBarBackRectangle.Layer = 101;
            m_scrollBarBackRectangle.Show();

            // Создаём передний прямоугольник полосы прокрутки
            m_scrollBarForeRectangle = m_canvas.CreateRectangle();
            m_scrollBarForeRectangle.Move(m_scrollBarBackRectangle.X + 1, m_scrollBarBackRectangle.Y + 1);
            m_scrollBarForeRectangle.Resize(m_scrollBarBackRectangle.Width - 2, m_scrollBarBackRectangle.Height - 2);
            m_scrollBarForeRectangle.Color = Color.Black;
            m_scrollBarForeRectangle.Layer = 102;
            m_scrollBarForeRectangle.Show();

            // Корректируем элементы
            m_items = new List<ListViewFormItem>(m_objects.Count);

            // Each object gets a button drawn on this form's canvas, in the same order, so indexes
            // match m_objects. Objects must be non-null because the ListViewFormItem constructor
            // calls ToString on them.
            Enumerable.Range(0, m_objects.Count).Select((x) => new
                {
                    index = x,
                    button = new ListViewFormItem(this, m_objects[x])
            })
                .ToList()
                .ForEach((x) =>
                {
                    // Rows leave 35 pixels on the right for the scroll bar and start hidden;
                    // ScrollTo shows only the visible slice.
                    x.button.Size = new Size(m_canvas.Width - 35, 35);
                    x.button.Layer = 102;
                    x.button.Visible = false;
                    m_items.Add(x.button);
                });

            var viewportHeight = m_canvas.Height - m_headerRect.Height;
            // Whole rows only, so a partly shown row does not count, e.g. a 286-pixel viewport gives
            // 7 rows.
            m_viewportCapacity = viewportHeight / ListViewFormItemHeight;

            m_visibleItems = new List<ListViewFormItem>(m_viewportCapacity);


            // Создаём прямоугольник-бегунок
            var handleRectangleHeight = Math.Max(20.0, Math.Min(1.0, (m_viewportCapacity / (float)m_items.Count)) * (m_scrollBarForeRectangle.Height - 2));

            m_handleRectangle = m_canvas.CreateRectangle();
            m_handleRectangle.Move(m_scrollBarForeRectangle.X + 2, m_scrollBarForeRectangle.Y + 1);
            m_handleRectangle.Resize(m_scrollBarForeRectangle.Width - 4, (int)handleRectangleHeight);
            m_handleRectangle.Color = Color.White;
            m_handleRectangle.Layer = m_scrollBarForeRectangle.Layer + 1;
            m_handleRectangle.Show();

            // With no initial selection the first item is selected, so Show always returns an item
            // unless cancelled; an empty list has none.
            m_selectedObjectIdx = m_selectedObjectIdx == -1 ? Math.Min(0, m_items.Count - 1) : m_selectedObjectIdx;
            if (m_selectedObjectIdx != -1)
            {
                m_items[m_selectedObjectIdx].SetFocus();
            }
            // Forced scrolling puts the selected row at the top even though the list starts at
            // offset 0. With no selection, index -1 gives position -40, which ScrollTo clamps to
            // 0.
            EnsureVisible(m_selectedObjectIdx, EnsureVisiblePreferPos.Top, true);


            m_canvas.Update();

            // Заставляем окно нажать правый и левый курсор для обновления внешнего вида
            using (loop.Lock())
            {
                // Process acts only on the releases: Right then Left leaves item mode active, with
                // the selected item focused and the bar white. The key-down events match no
                // branch, and with an empty list the early return in Process ignores all four.
                loop.QueueMessage(new KeyDownEvent(Keys.Right));
                loop.QueueMessage(new KeyUpEvent(Keys.Right));
                loop.QueueMessage(new KeyDownEvent(Keys.Left));
                loop.QueueMessage(new KeyUpEvent(Keys.Left));
            }

        }

        /// <summary>
        /// Which edge of the viewport a scrolled-to item should land on.
        /// </summary>
        private enum EnsureVisiblePreferPos
        {
            Top, Down
        }

        private int CalcItemPos(int itemIdx)
        {
            return itemIdx* ListViewFormItemHeight;
        }
        private void EnsureVisible(int objectIdx, EnsureVisiblePreferPos preferPos, bool forceScroll = false)
        {
            // Returns early only if the item lies wholly inside the viewport; otherwise, or when
            // forced, it scrolls. Example: with 7 rows of 40 in a 286-pixel viewport at offset 0,
            // row 6 spans 240 to 275 and stays put, while row 7 reaches 315 and scrolls.
            int needPos = CalcItemPos(objectIdx);

            if (!forceScroll)
            {
                // Item positions and the offset both start at zero under the header.
                var visibleFrom = m_topPos;
                var visibleTo = visibleFrom + (m_canvas.Height - m_headerRect.Height);
                if (visibleFrom <= needPos)
                {
                    // Если текущий элемент полностью видимый, то не скроллим
                    if (needPos + m_items[objectIdx].Size.Height <= visibleTo)
                    {
                        return;
                    }
                }
            }
            if (preferPos == EnsureVisiblePreferPos.Top)
            {
                ScrollTo(needPos);
            }
            else if (preferPos == EnsureVisiblePreferPos.Down)
            {
                // Down puts the item on the bottom row by scrolling to the item capacity-1 rows
                // above it. For example, with 7 rows, index 10 scrolls to row 4, so rows 4 to 10
                // show.
                ScrollTo(CalcItemPos(Math.Max(0, objectIdx - (m_viewportCapacity - 1))));
            }
            
        }

        private void ScrollTo(int newTop)
        {
            var viewportHeight = m_canvas.Height - m_headerRect.Height ;
            var pageHeight = m_items.Count * ListViewFormItemHeight;
            var maximumTop = Math.Max(0, pageHeight - (viewportHeight));
            var scrollableHeight = m_scrollBarForeRectangle.Height - 2 - m_handleRectangle.Height;

            // Clamped so the list never scrolls past its end or above its start; maximumTop is 0
            // when every row fits.
            m_topPos = Math.Max(0,Math.Min(maximumTop, newTop));


            // Скрываем старые элементы
            m_visibleItems.ForEach(x=>x.Visible = false);
            m_visibleItems.Clear();

            // Выводим видимые элементы
            var firstVisibleItemIdx = m_topPos / ListViewFormItemHeight;
            // Limited both by the viewport and by the rows left after the first visible one.
            var visibleItemCnt = Math.Min(m_items.Count - firstVisibleItemIdx, m_viewportCapacity);
            m_visibleItems.AddRange(Enumerable.Range(firstVisibleItemIdx, visibleItemCnt).Select(x=>m_items[x]));
            foreach (var idx in Enumerable.Range(0,m_visibleItems.Count))
            {
                var button = m_visibleItems[idx];
                button.Location = new Point(5, m_headerRect.Height + CalcItemPos(idx));
                button.Visible = true;
            }

            // Обновляем положение хендлера
            if (maximumTop != 0)
            {
                // The thumb moves across the free track in proportion to m_topPos over maximumTop
                // (the *100 and *0.01 cancel out). Halfway through the scroll range puts it
                // halfway down; when every row fits, it stays where Init put it.
                var adjustedHandleTop =  (int)(m_topPos * 100.0f / maximumTop * 0.01 * scrollableHeight);
                m_handleRectangle.Y = m_scrollBarForeRectangle.Y + 1 + adjustedHandleTop;
            }
        }

        public void CleanUp()
        {
            // Disposes the items and shapes Init created, so it must follow Init.
            foreach (var button in m_items)
            {
                button.Dispose();
            }
            m_handleRectangle.Dispose();
            m_scrollBarForeRectangle.Dispose();
            m_scrollBarBackRectangle.Dispose();
            m_textCaption.Dispose();
            m_headerRect.Dispose();
            m_backgroundRect.Dispose();
        }

        public void Invalidate()
        {
            m_canvas.Invalidate();
        }

        public void Update()
        {
            m_canvas.Update();
        }

        /// <summary>
        /// Отображает форму выбора из списка
        /// </summary>
        /// <param name="owner">Владелец</param>
        /// <param name="caption">Заголовок формы</param>
        /// <param name="objects">Объекты, которые нужно отобрать</param>
        /// <param name="selectedObject">Объект, находящийся сейчас в фокусе</param>
        /// <returns>Выбранный объект</returns>
        public static object Show(ICanvasProvider owner, string caption, List<object> objects, object selectedObject)
        {
            int selected = -1;
            if (selectedObject != null)
            {
                // An object that is not in the list leaves -1, which Init turns into the first
                // item.
                selected = objects.IndexOf(selectedObject);
            }

            var form = new ListViewForm(caption, objects, selected);
            Application.ExecLoop(form);

            owner.Update();

            // After Back, SelectedObject is null and the object passed in is returned unchanged;
            // an empty list returns it as well.
            return form.SelectedObject ?? selectedObject;
        }

        /// <summary>
        /// For subclass instances, whose constructor is protected. Unlike the other overload, a
        /// cancel here returns null.
        /// </summary>
        public static object Show(ICanvasProvider owner, ListViewForm form)
        {
            Application.ExecLoop(form);

            owner.Update();

            return form.SelectedObject;
        }
    }

    /// <summary>
    /// A list row button that keeps its source object in Data and shows its ToString text. Process
    /// rewrites Text after OnListViewItemClick returns true.
    /// </summary>
    internal class ListViewFormItem : Button
    {
        public object Data { get; private set; }

        public ListViewFormItem(ICanvasProvider canvasProvider, object data) : base(canvasProvider)
        {
            this.Data = data;
            Text = data.ToString();
        }


    }

}
