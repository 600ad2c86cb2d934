/*
 * Text control drawn through a TextBlock created on the owner's canvas with empty text, the
 * Univers font and size 20. Text, Color, FontName and FontSize read and write that block directly,
 * and each setter calls the owner's Invalidate so the change is redrawn. Layer, location, size and
 * visibility changes from Control are copied onto the block before the base handler runs.
 */
using JalteTo.Intermec.Gui.Primitives;

namespace JalteTo.Intermec.Gui.Controls
{
    public class Label : Control
    {
        #region Public Properties

        /// <summary>
        /// No value is stored here; the TextBlock holds the only copy of the text.
        /// </summary>
        public string Text
        {
            get { return m_textBlock.Text; } 
            set
            {
                m_textBlock.Text = value;
                m_owner.Invalidate();
            }
        }

        public Color Color
        {
            get { return m_textBlock.Color; }
            set 
            { 
                m_textBlock.Color = value;
                m_owner.Invalidate();
            }
        }

        public string FontName
        {
            get { return m_textBlock.FontName; }
            set
            {
                m_textBlock.FontName = value;
                m_owner.Invalidate();
            }
        }

        public int FontSize
        {
            get { return m_textBlock.FontSize; }
            set
            {
                m_textBlock.FontSize = value;
                m_owner.Invalidate();
            }
        }

        #endregion

        #region Constructor and IDisposable

        public Label(ICanvasProvider form)
        {
            m_owner = form;
            m_textBlock = m_owner.Canvas.CreateTextBlock(string.Empty, "Univers", 20);
        }

        /// <summary>
        /// The TextBlock is created in the constructor and released here, before the base Control.
        /// </summary>
        public override void Dispose()
        {
            m_textBlock.Dispose();
            base.Dispose();
        }

        #endregion

        #region Protected Methods

        protected override void OnLayerChanged()
        {
            m_textBlock.Layer = Layer;
            base.OnLayerChanged();
        }

        protected override void OnLocationChanged()
        {
            m_textBlock.Move(Location.X, Location.Y);
            base.OnLocationChanged();
        }

        protected override void OnSizeChanged()
        {
            m_textBlock.Resize(Size.Width, Size.Height);
            base.OnSizeChanged();
        }

        /// <summary>
        /// Visible maps to Show or Hide on the block; unlike the property setters, this path does
        /// not call Invalidate.
        /// </summary>
        protected override void OnVisibleChanged()
        {
            if (Visible)
                m_textBlock.Show();
            else
                m_textBlock.Hide();
            base.OnVisibleChanged();
        }

        #endregion

        #region Private Members

        private readonly TextBlock m_textBlock;

        private readonly ICanvasProvider m_owner;

        #endregion
    }
}
