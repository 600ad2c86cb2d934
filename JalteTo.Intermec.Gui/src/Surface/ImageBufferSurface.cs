/*
 * Sets up an Evas canvas that renders with the "buffer" engine into unmanaged memory owned by this
 * class and exposed as PixelBuffer. Init creates the canvas, allocates the pixel memory and writes
 * it into the engine info. Update redraws the whole screen into that memory and then calls
 * OnUpdated, which writes each frame to a file when DumpUpdates is set. Dispose frees the canvas
 * before the memory it draws into.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using JalteTo.Logs;
using JalteTo.Intermec.Gui.Adapters;

namespace JalteTo.Intermec.Gui.Surface
{
    internal class ImageBufferSurface : IEvasSurface
    {
        private IntPtr m_evas;
        private IDeviceAdapter m_device;
        private int m_frames;

        public IntPtr EvasHandle
        {
            get { return m_evas; }
        }

        public IntPtr PixelBuffer { get; private set; }
        public bool DumpUpdates { get; set; }

        /// <summary>
        /// Releases the canvas, then the buffer allocated for PixelBuffer.
        /// </summary>
        public virtual void Dispose()
        {
            NativeMethods.evas_free(m_evas);
            Marshal.FreeHGlobal(PixelBuffer);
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
            int renderMethod = NativeMethods.evas_render_method_lookup("buffer");
            if (renderMethod == 0)
            {
                Logger.Error("evas_render_method_lookup. Method not found");
                throw new InvalidOperationException("evas_render_method_lookup. Method not found");
            }
            NativeMethods.evas_output_method_set(m_evas, renderMethod);

            NativeMethods.evas_output_size_set(m_evas, m_device.ScreenWidth, m_device.ScreenHeight);
            NativeMethods.evas_output_viewport_set(m_evas, 0, 0, m_device.ScreenWidth, m_device.ScreenHeight);

            IntPtr infoPtr = NativeMethods.evas_engine_info_get(m_evas);
            // The engine info is copied into a managed struct and edited there, then written back
            // with StructureToPtr before evas_engine_info_set applies it.
            var info = (NativeMethods.EvasEngineBufferInfo)Marshal.PtrToStructure(infoPtr, typeof (NativeMethods.EvasEngineBufferInfo));
            info.AlphaThreshold = 0;
            info.DepthType = 4;
            // Four bytes per pixel: a 320x240 screen takes 307200 bytes, with 1280 bytes per row.
            info.DestBuffer = 
                PixelBuffer = Marshal.AllocHGlobal(m_device.ScreenWidth * m_device.ScreenHeight * 4);
            info.DestBufferRowBytes = m_device.ScreenWidth * 4;
            info.NewUpdateRegion = IntPtr.Zero;
            info.FreeUpdateRegion = IntPtr.Zero;
            Marshal.StructureToPtr(info, infoPtr, true);
            NativeMethods.evas_engine_info_set(m_evas, infoPtr);
        }
        public void Update()
        {
            NativeMethods.evas_damage_rectangle_add(m_evas, 0, 0, m_device.ScreenWidth, m_device.ScreenHeight);
            NativeMethods.evas_render_updates_free(NativeMethods.evas_render_updates(m_evas));
            OnUpdated();
        }

        protected virtual void OnUpdated()
        {
            if (DumpUpdates)
            {
                // Each dump takes the next counter value, so the files are frame_dump_0.dat,
                // frame_dump_1.dat and so on, each holding the raw pixel bytes.
                var fileName = Path.Combine("/home/user", string.Format("frame_dump_{0}.dat", m_frames++));
                var bufSize = m_device.ScreenWidth*m_device.ScreenHeight*4;
                var arr = new byte[bufSize];
                Marshal.Copy(PixelBuffer, arr,0, bufSize);
                File.WriteAllBytes(fileName, arr);
            }
        }
    }
}
