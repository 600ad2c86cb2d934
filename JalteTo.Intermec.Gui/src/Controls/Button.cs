/*
 * Draws a focusable button as two primitives on the owner's canvas: a rectangle, with a text block
 * one layer above it. The base class's change hooks keep both primitives in step with the
 * control's location, size, layer, visibility and focus. Every change that alters the picture
 * repositions the text where needed and invalidates the owner, which then redraws. A key-up of the
 * blue button raises Click and marks the event handled, and all other input is passed on.
 */
using System;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Primitives;

namespace JalteTo.Intermec.Gui.Controls
{
    /// <summary>
    /// A rectangle with a text on the owner's canvas: white with black text, green with white text
    /// while focused. Releasing OK (the blue button) clicks it.
    /// </summary>
    public class Button : FocusableControl
    {
        /// <summary>
        /// Width of a button line in characters.
        /// </summary>
        private const int LineLength = 27;

        public event EventHandler Click;

        public Button(ICanvasProvider owner)
        {
            m_owner = owner;
            // Both primitives are created on the owner's canvas, so the owner must already have a
            // Canvas when a button is built; UpdateColors then gives them their first colours from
            // the current focus state.
            m_rect = m_owner.Canvas.CreateRectangle();
            m_textBlock = m_owner.Canvas.CreateTextBlock(string.Empty);
            UpdateColors();
        }

        public string Text
        {
            get { return m_textBlock.Text; }
            set
            {
                m_textBlock.Text = value;
                // New text has a new measured size, so the position is computed again before the
                // redraw.
                PlaceText();
                m_owner.Invalidate();
            }
        }

        public HorizontalAlignment HorizontalTextAlignment
        {
            get { return m_horizontalTextAlignment; }
            set
            {
                m_horizontalTextAlignment = value;
                PlaceText();
                m_owner.Invalidate();
            }
        }

        /// <summary>
        /// Puts the caption at the left and the value at the right of one button line, e.g.
        /// "ЯЩИК:" and "По умолчанию" with 10 spaces between them.
        /// </summary>
        public static string FormatButton(string captionText, string valueText)
        {
            // When caption and value together reach 27 characters or more, space is zero or
            // negative, no gap is added and the line grows past LineLength; a null caption or
            // value throws on Length.
            var space = LineLength - captionText.Length - valueText.Length;
            return captionText + new string(' ', space > 0 ? space : 0) + valueText;
        }

        public override bool OnInputEvent(InputEvent evt)
        {
            var keyUpEvent = evt as KeyUpEvent;
            // Only the key-up counts, so the key-down of the same press returns false; a handled
            // click returns true even when Click has no subscribers.
            if (keyUpEvent != null && keyUpEvent.Key == Keys.BlueButton)
            {
                Click?.Invoke(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public override void Dispose()
        {
            // The primitives are released before the base class, while the owner's canvas objects
            // are still in place.
            m_textBlock.Dispose();
            m_rect.Dispose();
            base.Dispose();
        }

        protected override void OnFocusChanged()
        {
            UpdateColors();
            m_owner.Invalidate();
            base.OnFocusChanged();
        }

        protected override void OnLayerChanged()
        {
            m_rect.Layer = Layer;
            // One layer above the rectangle, so the text is drawn on top of it.
            m_textBlock.Layer = Layer + 1;
            base.OnLayerChanged();
        }

        protected override void OnLocationChanged()
        {
            m_rect.Move(Location.X, Location.Y);
            PlaceText();
            base.OnLocationChanged();
        }

        protected override void OnSizeChanged()
        {
            m_rect.Resize(Size.Width, Size.Height);
            PlaceText();
            base.OnSizeChanged();
        }

        protected override void OnVisibleChanged()
        {
            if (Visible)
            {
                m_rect.Show();
                m_textBlock.Show();
            }
            else
            {
                m_rect.Hide();
                m_textBlock.Hide();
            }
            base.OnVisibleChanged();
        }

        private void UpdateColors()
        {
            m_rect.Color = Focused ? Color.Green : Color.White;
            m_textBlock.Color = Focused ? Color.White : Color.Black;
        }

        /// <summary>
        /// Centres the text vertically, and horizontally as the alignment says.
        /// </summary>
        private void PlaceText()
        {
            int width, height;
            m_textBlock.GetSizeHint(out width, out height);
            var x = Location.X + TextMargin;
            if (m_horizontalTextAlignment == HorizontalAlignment.Center)
                x = Location.X + (Size.Width - width) / 2;
            else if (m_horizontalTextAlignment == HorizontalAlignment.Right)
                x = Location.X + Size.Width - width - TextMargin;
            m_textBlock.Move(x, Location.Y + (Size.Height - height) / 2);
            // The text block is never made wider than the button, so longer text is cut to the
            // button width.
            m_textBlock.Resize(Math.Min(width, Size.Width), height);
        }

        private const int TextMargin = 3;

        private HorizontalAlignment m_horizontalTextAlignment = HorizontalAlignment.Left;

        private readonly Rectangle m_rect;

        private readonly TextBlock m_textBlock;

        private readonly ICanvasProvider m_owner;
    }
}
