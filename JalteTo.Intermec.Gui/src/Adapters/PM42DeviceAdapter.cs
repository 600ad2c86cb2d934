/*
 * Device adapter for a 320 by 234 screen whose frames are copied into the Linux framebuffer
 * /dev/fb0. The constructor sets up the idl library in one of two ways, depending on
 * FirmwareVersion_Late1017, then initialises evas. Dispose undoes the matching branch and ends
 * with idlProcessExit. CreateAndInitSurface returns EvasSurface instances, which push their pixel
 * buffer through Transform after each base update. All surfaces share one static Transformer, so
 * they all write into the same mapped framebuffer memory.
 */
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Surface;
using System;
using System.Threading;
using JalteTo.Logs;
using System.Runtime.InteropServices;
using System.IO;

namespace JalteTo.Intermec.Gui.Adapters
{
    internal class PM42DeviceAdapter : IDeviceAdapter
    {
        /// <summary>
        /// Holds a descriptor for /dev/fb0 and a mapping of 240 * 480 * 4 = 460800 bytes, that is
        /// 240 rows of 1920 bytes.
        /// </summary>
        private class Transformer
        {
            public Transformer()
            {
                // A negative descriptor throws IOException carrying the last native error number.
                m_fd = NativeMethods.open("/dev/fb0", 2 /*O_RDWR*/);
                if (m_fd < 0)
                    throw new IOException(string.Format("Can't open \"/dev/fb0\". Error {0}", Marshal.GetLastWin32Error()));

                // The mapping is MAP_SHARED, so bytes written through m_outBuf go to the device
                // file and not to a private copy.
                m_outBuf = NativeMethods.mmap(IntPtr.Zero, 240 * 480 * 4, 0x01 | 0x02 /*PROT_WRITE|PROT_READ*/, 0x01 /*MAP_SHARED*/, m_fd, 0);
                if (m_outBuf == IntPtr.Zero)
                    throw new IOException(string.Format("Can't mmap on \"/dev/fb0\" Error {0}", Marshal.GetLastWin32Error()));
            }

            /// <summary>
            /// Source holds the 234 rows of the screen; each row reads 106 groups of 12 bytes plus
            /// one group of 8, 1280 bytes in all.
            /// </summary>
            public unsafe void Transform(IntPtr source)
            {
                // The source pointer is not bounds-checked. It must point at 234 rows of 1280
                // bytes, 299520 in all, which matches the 320 by 234 surface at four bytes per
                // pixel.
                var pOut = (byte*)m_outBuf.ToPointer();
                var pSource = (byte*)source.ToPointer();
            
                // Writes 234 rows of 480 output pixels, 1920 bytes per row.
                for (var i = 0; i < 234; ++i)
                {
                    // pLine walks the current output row in 16-byte steps, and pNextLine stays 16
                    // bytes ahead. Setting pOut to pNextLine before each group leaves pOut on the
                    // first byte after the row once it ends, which is where the next row starts.
                    var pLine = pOut;
                    var pNextLine = pOut + 4 * 4;

                    // j counts output pixels, four per 16-byte group. The 106 groups cover pixels
                    // 0 to 423, each built from 12 source bytes, with output bytes 2, 5, 8 and 15
                    // set to 0.
                    for (var j = 0; j < 424; j += 4)
                    {
                        pOut = pNextLine;

                        *pLine = pSource[1];
                        *(pLine + 1) = pSource[2];
                        *(pLine + 2) = 0;
                        *(pLine + 3) = pSource[3];

                        *(pLine + 4) = pSource[6];
                        *(pLine + 5) = 0;
                        *(pLine + 6) = *pSource;
                        *(pLine + 7) = pSource[7];

                        *(pLine + 8) = 0;
                        *(pLine + 9) = pSource[4];
                        *(pLine + 10) = pSource[5];
                        *(pLine + 11) = pSource[11];

                        *(pLine + 12) = pSource[8];
                        *(pLine + 13) = pSource[9];
                        *(pLine + 14) = pSource[10];
                        *(pLine + 15) = 0;

                        pSource += 12;

                        pLine += 16;
                        pNextLine += 16;
                    }

                    // The group for pixels 424 to 427 reads only the last 8 source bytes of the
                    // row, and its output bytes 11 to 15 are zero; 106 * 12 + 8 = 1280 source
                    // bytes per row.
                    pOut = pNextLine;

                    *pLine = pSource[1];
                    *(pLine + 1) = pSource[2];
                    *(pLine + 2) = 0;
                    *(pLine + 3) = pSource[3];

                    *(pLine + 4) = pSource[6];
                    *(pLine + 5) = 0;
                    *(pLine + 6) = *pSource;
                    *(pLine + 7) = pSource[7];

                    *(pLine + 8) = 0;
                    *(pLine + 9) = pSource[4];
                    *(pLine + 10) = pSource[5];
                    *(pLine + 11) = 0;

                    *(pLine + 12) = 0;
                    *(pLine + 13) = 0;
                    *(pLine + 14) = 0;
                    *(pLine + 15) = 0;

                    pSource += 8;

                    pLine += 16;
                    pNextLine += 16;

                    // Pixels 428 to 479 are 13 groups of 16 zero bytes that fill out the 1920-byte
                    // row; the 6 mapped rows after row 233 are never written.
                    for (var j = 428; j < 480; j += 4)
                    {
                        pOut = pNextLine;

                        *pLine = 0;
                        *(pLine + 1) = 0;
                        *(pLine + 2) = 0;
                        *(pLine + 3) = 0;

                        *(pLine + 4) = 0;
                        *(pLine + 5) = 0;
                        *(pLine + 6) = 0;
                        *(pLine + 7) = 0;

                        *(pLine + 8) = 0;
                        *(pLine + 9) = 0;
                        *(pLine + 10) = 0;
                        *(pLine + 11) = 0;

                        *(pLine + 12) = 0;
                        *(pLine + 13) = 0;
                        *(pLine + 14) = 0;
                        *(pLine + 15) = 0;

                        pLine += 16;
                        pNextLine += 16;
                    }
                }
            }

            private IntPtr m_outBuf;
            private int m_fd;
        }

        /// <summary>
        /// Image buffer surface that copies its pixel buffer to the framebuffer through the
        /// Transformer it was given.
        /// </summary>
        private class EvasSurface : ImageBufferSurface
        {
            public EvasSurface(Transformer transformer)
            {
                // Interlocked.Increment gives each instance a distinct id starting at 1, even when
                // surfaces are created on several threads; the id appears only in trace lines.
                m_currentId = Interlocked.Increment(ref mS_id);
                m_transformer = transformer;
            }
        
            protected override void OnUpdated()
            {
                // The base update runs first, so Transform reads the pixel buffer as it stands
                // after base.OnUpdated.
                base.OnUpdated();

                Logger.Trace($"OnUpdated {m_currentId}, PixelBuf {PixelBuffer.ToInt32()} >>>");
                try
                {
                    m_transformer.Transform(PixelBuffer);
                }
                catch (NullReferenceException)
                {
                    // A NullReferenceException from Transform is traced and swallowed, so the
                    // update returns normally; other exceptions propagate.
                    Logger.Trace($"OnUpdated {m_currentId}, PixelBuf {PixelBuffer.ToInt32()} NullReference catched");
                }

                Logger.Trace($"OnUpdated {m_currentId}, PixelBuf {PixelBuffer.ToInt32()} <<<");
            }

            private readonly Transformer m_transformer;

            private readonly int m_currentId;

            /// <summary>
            /// Shared by all EvasSurface instances and changed only through Interlocked.Increment.
            /// </summary>
            private static int mS_id;
        }

        #region Public Properties

        /// <summary>
        /// Height 234 and width 320 match the 234 rows of 1280 bytes (320 four-byte pixels) that
        /// Transform reads.
        /// </summary>
        public int ScreenHeight
        { 
            get { return 234; }
        }

        public int ScreenWidth
        {
            get { return 320; }
        }

        #endregion

        #region Constructor and Creators
       
        public PM42DeviceAdapter()
        {
            NativeMethods.idlInit();

            // Dispose checks the same flag to choose the matching teardown. On late firmware the
            // idl UI starts, the fp process is stopped and an IntermecKeypad is used. Otherwise
            // communication is opened and event 74 is set on the shared memory handle. After a
            // one-second pause a Keyboard is created.
            if (PrinterInfo.FirmwareVersion_Late1017)
            {
                NativeMethods.idlInitUI();

                AdaptersCommon.KillFingerprint();
                Keyboard = new IntermecKeypad();
            }
            else
            {
                NativeMethods.idlInitCommunication();
                NativeMethods.shmSetEvent(NativeMethods.idlGetShmHandle(), 74 /*LED_BT*/, 1);

                Thread.Sleep(1000);

                Keyboard = new Keyboard();
            }

            // evas_init runs last on both paths, after the idl setup and keyboard creation.
            NativeMethods.evas_init();
        }

        public IKeyboard Keyboard { get; }

        /// <summary>
        /// Each call makes a new EvasSurface bound to the shared static transformer; the caller
        /// owns and disposes it.
        /// </summary>
        public IEvasSurface CreateAndInitSurface()
        {
            var s = new EvasSurface(mS_transformer);
            s.Init(this);

            return s;
        }

        public void Dispose()
        {
            Keyboard?.Dispose();

            // Mirrors the constructor branch: late firmware cleans up the idl UI, and older
            // firmware sets event 75 on the shared memory handle. idlProcessExit runs in both
            // cases, after the keyboard is disposed.
            if (PrinterInfo.FirmwareVersion_Late1017)
            {
                NativeMethods.idlCleanupUI(1);
            }
            else
            {
                NativeMethods.shmSetEvent(NativeMethods.idlGetShmHandle(), 75 /*LED_BT*/, 1);
            }
            
            NativeMethods.idlProcessExit();            
        }

        #endregion

        /// <summary>
        /// Created once for the class, so /dev/fb0 is opened and mapped once, no later than the
        /// first use of this field. An IOException from the constructor reaches callers wrapped in
        /// TypeInitializationException.
        /// </summary>
        private static readonly Transformer mS_transformer = new Transformer();
    }
}
