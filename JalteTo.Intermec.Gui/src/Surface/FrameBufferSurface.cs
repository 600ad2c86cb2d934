/*
 * Sets up an Evas canvas that renders with the "fb" engine at the device's full screen size and
 * redraws it on demand. Init must run before EvasHandle or Update are used, and Dispose frees the
 * canvas.
 */
using System;
using JalteTo.Logs;
using JalteTo.Intermec.Gui.Adapters;

namespace JalteTo.Intermec.Gui.Surface
{
    internal class FrameBufferSurface : IEvasSurface
    {
        private IntPtr m_evas;
        private IDeviceAdapter m_device;

        public IntPtr EvasHandle
        {
            get { return m_evas; }
        }

        public void Dispose()
        {
            NativeMethods.evas_free(m_evas);
        }
        public void Init(IDeviceAdapter device)
        {
            m_device = device;
            m_evas = NativeMethods.evas_new();

            if (m_evas == IntPtr.Zero)
            {
                Logger.Error("evas_new() fail");
                throw new InvalidOperationException("evas_new() fail");
            }
            // A lookup result of 0 means the engine was not found, so Init throws before
            // configuring any output.
            int renderMethod = NativeMethods.evas_render_method_lookup("fb");
            if (renderMethod == 0)
            {
                Logger.Error("evas_render_method_lookup. Method not found");
                throw new InvalidOperationException("evas_render_method_lookup. Method not found");
            }
            NativeMethods.evas_output_method_set(m_evas, renderMethod);

            NativeMethods.evas_output_size_set(m_evas, m_device.ScreenWidth, m_device.ScreenHeight);
            NativeMethods.evas_output_viewport_set(m_evas, 0, 0, m_device.ScreenWidth, m_device.ScreenHeight);

            IntPtr infoPtr = NativeMethods.evas_engine_info_get(m_evas);
            NativeMethods.evas_engine_info_set(m_evas, infoPtr);
        }

        public void Update()
        {
            // Marking the whole screen as damaged makes each Update redraw every pixel, not just
            // the changed objects; the returned update list is freed right away.
            NativeMethods.evas_damage_rectangle_add(m_evas, 0, 0, m_device.ScreenWidth, m_device.ScreenHeight);
            NativeMethods.evas_render_updates_free(NativeMethods.evas_render_updates(m_evas));
        }
    }
}
