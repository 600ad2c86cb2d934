/*
 * Wraps one native Evas object handle and keeps C# copies of its position, size, layer, colour and
 * visibility. Each change is forwarded to the native object, and then the owning Canvas is asked
 * to redraw. The constructor reads layer, colour and visibility back from the native object.
 * Position and size start at zero and only reflect calls made through this class. The property
 * setters and Show/Hide skip values that have not changed, so those cause no native call or
 * invalidation, while Move and Resize always call through.
 */
using System;
using JalteTo.Logs;

namespace JalteTo.Intermec.Gui.Primitives
{
    public abstract class Primitive : IDisposable
    {
        private int m_x = 0;
        private int m_y = 0;
        private int m_width = 0;
        private int m_height = 0;
        private int m_layer = 0;
        private Color m_color;
        private bool m_visible = false;
        /// <summary>
        /// Native object handle owned by this instance; Dispose deletes it.
        /// </summary>
        protected readonly IntPtr Handle;
        protected readonly Canvas Canvas;

        protected Primitive(Canvas canvas, IntPtr handle)
        {
            Canvas = canvas;
            Handle = handle;

            // Layer, colour and visibility are read back so that the getters and the equality
            // checks in the setters start from the object's real state.
            m_layer = NativeMethods.evas_object_layer_get(Handle);
            int r, g, b, a;
            NativeMethods.evas_object_color_get(handle, out r, out g, out b, out a);
            m_color.R = r;
            m_color.G = g;
            m_color.B = b;
            m_color.A = a;
            m_visible = NativeMethods.evas_object_visible_get(handle);
        }

        public void Move(int x, int y)
        {
            m_x = x;
            m_y = y;
            NativeMethods.evas_object_move(Handle, x, y);
            Canvas.Invalidate();
        }

        public void Resize(int width, int height)
        {
            m_width = width;
            m_height = height;
            NativeMethods.evas_object_resize(Handle, width, height);
            Canvas.Invalidate();
        }

        public void Show()
        {
            // Guarding on the cached flag keeps repeated Show calls from invalidating the canvas
            // again.
            if(m_visible)
                return;
            m_visible = true;
            NativeMethods.evas_object_show(Handle);
            Canvas.Invalidate();
        }

        public void Hide()
        {
            if (!m_visible)
                return;
            m_visible = false;
            NativeMethods.evas_object_hide(Handle);
            Canvas.Invalidate();
        }


        public int Layer
        {
            get { return m_layer; }
            set
            {
                if (m_layer == value)
                    return;
                m_layer = value;
                NativeMethods.evas_object_layer_set(Handle, m_layer);
                Canvas.Invalidate();
            }
        }

        public int X
        {
            get { return m_x; }
            set
            {
                if (m_x == value)
                    return;
                m_x = value;
                // X and Y each move the object using the other cached coordinate: setting X to 10
                // while Y is 5 moves the object to (10, 5).
                NativeMethods.evas_object_move(Handle, m_x, m_y);
                Canvas.Invalidate();
            }
        }

        public int Y
        {
            get { return m_y; }
            set
            {
                if (m_y == value)
                    return;
                m_y = value;
                NativeMethods.evas_object_move(Handle, m_x, m_y);
                Canvas.Invalidate();
            }
        }

        public int Width
        {
            get { return m_width; }
            set
            {
                if (m_width == value)
                    return;
                m_width = value;
                // Width and Height resize using the other cached dimension; like X and Y, the pair
                // starts at zero unless Resize or these setters were used.
                NativeMethods.evas_object_resize(Handle, m_width, m_height);
                Canvas.Invalidate();
            }
        }
        public int Height
        {
            get { return m_height; }
            set
            {
                if (m_height == value)
                    return;
                m_height = value;
                NativeMethods.evas_object_resize(Handle, m_width, m_height);
                Canvas.Invalidate();
            }
        }
        public Color Color
        {
            get { return m_color; }
            set
            {
                // This is the static object.Equals, so both values are boxed and compared through
                // Color's own Equals.
                if (Equals(m_color, value))
                    return;
                m_color = value;
                NativeMethods.evas_object_color_set(Handle, m_color.R, m_color.G, m_color.B, m_color.A);
                Canvas.Invalidate();
            }
        }

        /// <summary>
        /// The object is hidden before it is deleted, and the canvas is redrawn without it.
        /// </summary>
        public virtual void Dispose()
        {
            NativeMethods.evas_object_hide(Handle);
            NativeMethods.evas_object_del(Handle);
            Canvas.Invalidate();
        }
    }
}
