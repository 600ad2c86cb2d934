using System;
using JalteTo.Intermec.Gui.Events;

namespace JalteTo.Intermec.Gui.Controls
{
    /// <summary>
    /// Base of the controls on a form; a change of size, location, layer or visibility calls the
    /// matching On...Changed, where a control moves its primitives.
    /// </summary>
    public abstract class Control : IDisposable
    {
        private Size m_size;
        private Point m_location;
        private int m_layer;
        private bool m_visible;

        public Size Size
        {
            get { return m_size; }
            set
            {
                if (Equals(m_size, value))
                    return;
                m_size = value;
                OnSizeChanged();
            }
        }

        public Point Location
        {
            get { return m_location; }
            set
            {
                if (Equals(m_location, value))
                    return;
                m_location = value;
                OnLocationChanged();
            }
        }

        public int Layer
        {
            get { return m_layer; }
            set
            {
                if (m_layer == value)
                    return;
                m_layer = value;
                OnLayerChanged();
            }
        }

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                if (m_visible == value)
                    return;
                m_visible = value;
                OnVisibleChanged();
            }
        }

        /// <summary>
        /// Returns true when the control has consumed the event.
        /// </summary>
        public virtual bool OnInputEvent(InputEvent evt)
        {
            return false;
        }

        public virtual void Dispose()
        {
        }

        protected virtual void OnSizeChanged()
        {
        }

        protected virtual void OnLocationChanged()
        {
        }

        protected virtual void OnLayerChanged()
        {
        }

        protected virtual void OnVisibleChanged()
        {
        }
    }

    /// <summary>
    /// A control that can hold the input focus.
    /// </summary>
    public abstract class FocusableControl : Control
    {
        public bool Focused { get; private set; }

        public void SetFocus()
        {
            Focused = true;
            OnFocusChanged();
        }

        public void ResetFocus()
        {
            Focused = false;
            OnFocusChanged();
        }

        protected virtual void OnFocusChanged()
        {
        }
    }
}
