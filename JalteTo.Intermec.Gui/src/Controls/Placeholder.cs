/*
 * Control shown as a black rectangle created on the owner's canvas. Layer, location, size and
 * visibility changes are copied onto the rectangle before the base handler runs. Dispose releases
 * the rectangle before the base Control. It has no setters of its own, so it never calls the
 * owner's Invalidate.
 */
using JalteTo.Intermec.Gui.Primitives;

namespace JalteTo.Intermec.Gui.Controls
{
    public class Placeholder : Control
    {
        #region Public Methods

        public Placeholder(ICanvasProvider form)
        {
            m_owner = form;
            m_rect = m_owner.Canvas.CreateRectangle();
            // Black is set once at creation, and nothing here changes it later.
            m_rect.Color = Color.Black;            
        }

        public override void Dispose()
        {
            m_rect.Dispose();
            base.Dispose();
        }

        #endregion

        #region Protected

        protected override void OnLayerChanged()
        {
            m_rect.Layer = Layer;
            base.OnLayerChanged();
        }

        protected override void OnLocationChanged()
        {
            m_rect.Move(Location.X, Location.Y);
            base.OnLocationChanged();
        }

        protected override void OnSizeChanged()
        {
            m_rect.Resize(Size.Width, Size.Height);
            base.OnSizeChanged();
        }

        protected override void OnVisibleChanged()
        {
            if (Visible)
                m_rect.Show();
            else
                m_rect.Hide();
            base.OnVisibleChanged();
        }

        #endregion

        #region Private Members

        private readonly Rectangle m_rect;

        private readonly ICanvasProvider m_owner;

        #endregion
    }
}
