using JalteTo.Intermec.Gui.Adapters;
using System;

namespace JalteTo.Intermec.Gui.Surface
{
    /// <summary>
    /// Provides access to evas surface functionality.
    /// Each surface should be created by corresponding <c>IDeviceAdapter</c>
    /// </summary>
    public interface IEvasSurface : IDisposable
    {
        /// <summary>
        /// Evas handle that can be used for interaction with evas native library.
        /// </summary>
        IntPtr EvasHandle { get; }

        /// <summary>
        /// Initializes the surface.
        /// </summary>
        /// <param name="device">The device that must be used to access particular printer capabilities.</param>
        void Init(IDeviceAdapter device);

        /// <summary>
        /// Force surface update.
        /// </summary>
        void Update();
    }
}
