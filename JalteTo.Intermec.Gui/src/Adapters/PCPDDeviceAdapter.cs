/*
 * Device adapter for a 314 by 234 screen. The constructor runs idlInit, then either opens
 * communication on older firmware or stops the fp process on FirmwareVersion_Late1017. After that
 * it starts the idl UI and evas and creates the Keyboard. Dispose releases the keyboard before
 * calling idlProcessExit.
 */
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Surface;

namespace JalteTo.Intermec.Gui.Adapters
{
    internal class PCPDDeviceAdapter : IDeviceAdapter
    {
        #region Public Properties

        public int ScreenWidth { get { return 314; } }
        public int ScreenHeight { get { return 234; } }

        public IKeyboard Keyboard { get; }

        #endregion

        #region Constructor and Creators


        public PCPDDeviceAdapter()
        {
            NativeMethods.idlInit();

            if (!PrinterInfo.FirmwareVersion_Late1017)
            {
                NativeMethods.idlInitCommunication();
            }
            else
            {
                AdaptersCommon.KillFingerprint();
            }

            NativeMethods.idlInitUI();
           
            NativeMethods.evas_init();

            Keyboard = new Keyboard();
        }

        /// <summary>
        /// Each call returns a new FrameBufferSurface initialised with this adapter; no reference
        /// is kept here, so the caller owns and disposes it.
        /// </summary>
        public IEvasSurface CreateAndInitSurface()
        {
            var s = new FrameBufferSurface();
            s.Init(this);

            return s;
        }

        public void Dispose()
        {
            Keyboard.Dispose();
            NativeMethods.idlProcessExit();
        }

        #endregion
    }
}
