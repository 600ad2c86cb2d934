/*
 * Contract for a printer device: fixed screen size, a keyboard, surface creation and disposal.
 */
using JalteTo.Intermec.Gui.Surface;
using System;

namespace JalteTo.Intermec.Gui.Adapters
{
    public interface IDeviceAdapter : IDisposable
    {
        #region Public Properties

        int ScreenWidth { get; }

        int ScreenHeight { get; }
        #endregion

        IEvasSurface CreateAndInitSurface();

        IKeyboard Keyboard { get; }
    }
}
