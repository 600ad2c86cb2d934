/*
 * Reads button codes from a character device and raises each byte as a key event on a background
 * thread. The constructor opens the device, retrying while it reports busy, and only then starts
 * the listener thread. Dispose sets the exit flag, waits for that thread and closes the
 * descriptor. The thread polls with a one-second timeout so it notices the flag, reads up to ten
 * bytes per wakeup and looks each byte up in EventsMap. Application subscribes and posts each
 * event into its event loop queue.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JalteTo.Logs;
using JalteTo.Intermec.Gui.Events;

namespace JalteTo.Intermec.Gui {
    public class Keyboard : IKeyboard, IDisposable {

        public event OnKeyEventDelegate OnKeyEvent;

        /// <summary>
        /// Each code maps to one preallocated event object, so every press of the same button hands
        /// subscribers the same instance; codes missing here are logged and skipped.
        /// </summary>
        public static readonly Dictionary<int, KeyEvent> EventsMap = new Dictionary<int, KeyEvent> {
            { 138, new KeyDownEvent( Keys.BlueButton ) },
            { 10, new KeyUpEvent( Keys.BlueButton ) },

            { 144, new KeyDownEvent( Keys.Down ) },
            { 16, new KeyUpEvent( Keys.Down ) },

            { 143, new KeyDownEvent( Keys.Up ) },
            { 15, new KeyUpEvent( Keys.Up ) },

            { 141, new KeyDownEvent( Keys.Left ) },
            { 13, new KeyUpEvent( Keys.Left ) },

            { 142, new KeyDownEvent( Keys.Right ) },
            { 14, new KeyUpEvent( Keys.Right ) },

            { 137, new KeyDownEvent( Keys.Back ) },
            { 9, new KeyUpEvent( Keys.Back ) },

            { 136, new KeyDownEvent( Keys.Home ) },
            { 8, new KeyUpEvent( Keys.Home ) },

            { 139, new KeyDownEvent( Keys.PrintFeed ) },
            { 11, new KeyUpEvent( Keys.PrintFeed ) }
        };

        public Keyboard() {
            // Worked count: each EBUSY failure decrements from 20, and the twentieth failure
            // reaches 0 and gives up, so there are at most 20 open attempts with 19 sleeps of 100
            // ms, about 1.9 seconds.
            var retryCount = 20;
            int err;
            while ( true ) {
                m_fd = open( "/dev/buttons", O_RDONLY );
                if ( m_fd >= 0 ) {
                    break;
                }

                err = Marshal.GetLastWin32Error();
                // Any error other than busy gives up at once; the early return leaves m_thread
                // null, so no events are ever raised and Dispose does nothing.
                if ( err != EBUSY ) {
                    Logger.Error( string.Format( "can't open buttons device. errno {0}", err ) );
                    return;
                }

                retryCount--;
                if ( retryCount <= 0 ) {
                    Logger.Error( string.Format( "can't open buttons device. errno {0}", err ) );
                    return;
                }
                Thread.Sleep( 100 );
            }

            m_thread = new Thread( ThreadProc ) {Name = "ButtonsDeviceListener"};
            m_thread.Start();
        }

        public void Dispose() {
            if ( m_thread != null ) {
                m_exit = true;

                // The listener checks m_exit at least once per 1000 ms poll timeout, so 5000 ms
                // normally covers its exit; the descriptor is closed whether or not the join
                // succeeded.
                if ( !m_thread.Join( 5000 ) ) {
                    Logger.Warning( "Timeout while waiting buttons device thread ended normaly" );
                }

                close( m_fd );
                m_thread = null;
            }
        }

        [DllImport( "/lib/libc.so.6", SetLastError = true )]
        private static extern int poll( IntPtr fds, int nfds, int timeout );

        [DllImport( "/lib/libc.so.6", SetLastError = true )]
        private static extern int read( int fd, byte[] data, int dataLen );

        [DllImport( "/lib/libc.so.6", SetLastError = true )]
        private static extern int open( [MarshalAs( UnmanagedType.LPStr )] string pathname, int flags );

        [DllImport( "/lib/libc.so.6", SetLastError = true )]
        private static extern int close( int fd );

        private unsafe void ThreadProc( object param ) {
            Logger.Trace( Thread.CurrentThread.Name + " started" );

            var buffer = new byte[10];

            var fds = new pollfd();

#pragma warning disable 618
            fds.fd = m_fd;
#pragma warning restore 618

            fds.events = 1; // poll for input event
            fds.revents = 0;

            while ( !m_exit ) {
                // The pollfd lives on this thread's stack, so its address stays fixed for the call
                // without pinning.
                var ret = poll( (IntPtr)( &fds ), 1, 1000 );
                if ( ret == 0 ) {
                    // timeout - check exit flag
                    continue;
                }

                if ( ret == -1 ) {
                    // poll error
                    var err = Marshal.GetLastWin32Error();
                    // A signal that interrupts poll leads to a retry; any other poll error ends
                    // the loop.
                    if ( err != EINTR ) {
                        // не прерывание сигналом - break-им цикл
                        break;
                    }
                    continue;
                }
                
                // A read result of zero or less ends the thread without the closing trace below.
                var size = read( m_fd, buffer, buffer.Length );
                if ( size < 1 ) {
                    Logger.Trace( string.Format( "Read from buttons device return {0}. Exiting from thread", size ) );
                    return;
                }

                var evtH = OnKeyEvent;
                if ( evtH != null ) {
                    for ( var i = 0; i < size; i++ ) {
                        // The try wraps each byte, so a throwing subscriber loses only that code
                        // and the rest of the buffer is still dispatched.
                        try {
                            KeyEvent evt;
                            if ( !EventsMap.TryGetValue( buffer[i], out evt ) ) {
                                Logger.Warning( "Unknown button code " + buffer[i].ToString( "X2" ) );
                                continue;
                            }

                            evtH( evt );
                        }
                        catch ( Exception exp ) {
                            Logger.Error(
                                string.Format( "Exception occurs while processing OnKey({0})\r\n{1}", buffer[i],
                                               Logger.FormatException( exp ) ) );
                        }
                    }
                }
            }

            Logger.Trace( Thread.CurrentThread.Name + " ended" );
        }

        private const int O_RDONLY = 0;
        private const int EINTR = 4;
        private const int EBUSY = 16;

        private Thread m_thread;

        private bool m_exit;

        private int m_fd;

        /// <summary>
        /// Field order and sizes (int, short, short) follow the POSIX pollfd layout that poll reads
        /// through the pointer.
        /// </summary>
        struct pollfd {
            public int fd;
            public short events;
            public short revents;
        }
    }
}
