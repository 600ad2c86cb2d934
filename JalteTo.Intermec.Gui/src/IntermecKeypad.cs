/*
 * Bridges a native keypad library to managed key events. The constructor initializes the native
 * keypad, registers BackendEvent as the button callback, and starts a dedicated thread that runs
 * the native UI main loop. A one-second native timer polls a static exit flag. Dispose sets that
 * flag, waits for the thread to end, then unregisters the button callback and cleans up the
 * keypad. Key codes found in Keyboard.EventsMap are raised through OnKeyEvent, and other codes are
 * logged as warnings.
 */
using System;
using System.Threading;

namespace JalteTo.Intermec.Gui
{
    public class IntermecKeypad : IDisposable, IKeyboard
    {
        private class KeyEventArgs : EventArgs
        {
            public char KeyChar { get; set; }
        }

        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable while it is
        /// registered.
        /// </summary>
        private NativeMethods.ButtonCallback buttonCallback;

        private bool disposed;

        public event OnKeyEventDelegate OnKeyEvent;

        /// <summary>
        /// Static, so all instances share it, and each new instance resets it to false.
        /// </summary>
        private static bool _keypadThreadExitRequested;

        /// <summary>
        /// Returns 1 while no exit is requested. Once the flag is set, it stops the main loop and
        /// returns 0.
        /// </summary>
        private static int TimerCallback(IntPtr data)
        {
            if (_keypadThreadExitRequested)
            {
                JalteTo.Logs.Logger.Trace("IntermecKeypad stopping main loop");
                NativeMethods.idlUIStopMainLoop();
                return 0;
            }
            return 1;
        }

        private void ThreadProc()
        {
            NativeMethods.TimerCallback cb = TimerCallback;
            int timerId = NativeMethods.idlUIRegisterCallbackTimer(1 * 1000, cb);
            {
                JalteTo.Logs.Logger.Trace("IntermecKeypad starting main loop");
                NativeMethods.idlUIMainLoop();
                JalteTo.Logs.Logger.Trace("IntermecKeypad main loop stopped");
            }
            NativeMethods.idlUIUnregisterCallbackTimer(timerId);
            // Keeps the timer delegate reachable until the native loop no longer calls it.
            GC.KeepAlive(cb);
        }

        private Thread _keypadThread;

        private KeyEventArgs eventArgs = new KeyEventArgs();

        public IntermecKeypad()
        {
            int status = NativeMethods.idlInitUIKeypad();
            JalteTo.Logs.Logger.Trace($"{nameof(IntermecKeypad)} init status {status}");

            _keypadThreadExitRequested = false;
            buttonCallback = BackendEvent;
            NativeMethods.idlUIRegisterCallbackButton(buttonCallback);

            _keypadThread = new Thread(ThreadProc);
            _keypadThread.Name = "Keypad thread";
            _keypadThread.Start();
        }

        ~IntermecKeypad()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                JalteTo.Logs.Logger.Trace("Disposing IntermecKeypad");
                _keypadThreadExitRequested = true;
                // Blocks until the next timer tick, up to about one second, lets the main loop
                // return. The join comes before unregistering and cleanup.
                _keypadThread.Join();

                NativeMethods.idlUIUnregisterCallbackButton();

                NativeMethods.idlCleanupUIKeypad();

                buttonCallback = null;

                JalteTo.Logs.Logger.Trace("IntermecKeypad has been disposed");
            }

            // Set outside the check, so repeated calls skip the teardown.
            disposed = true;
        }

        internal void BackendEvent(int keycode)
        {
            var keyEvent = Translate(keycode);
            if (keyEvent == null)
            {
                JalteTo.Logs.Logger.Warning($"{nameof(IntermecKeypad)} uknown key code {keycode}");
            }
            else
            {
                // Subscribers run synchronously inside the native callback.
                OnKeyEvent?.Invoke(keyEvent);
            }
        }

        /// <summary>
        /// Returns null for codes absent from the map.
        /// </summary>
        private Events.KeyEvent Translate(int keycode)
        {
            if (Keyboard.EventsMap.TryGetValue(keycode, out Events.KeyEvent evt))
            {
                return evt;
            }
            return null;
        }
    }
}
