/*
 * Base for devices read from a Linux character device through libc calls. The constructor starts a
 * named background thread. That thread opens the port read-only, takes the terminal out of
 * canonical mode, then polls and reads in a loop, passing each chunk to the derived class's
 * OnBytesReaded on the same thread. Dispose asks the loop to stop and waits for it, aborting the
 * thread if it does not finish.
 */
using JalteTo.Logs;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace JalteTo.Intermec.Scanner
{
    public abstract class PortDevice : IDisposable
    {
        protected const int O_RDONLY = 0x0000;
        protected const int O_DIRECT = 0x40000;

        /// <summary>
        /// Mirrors the C pollfd layout that is passed to poll by pointer, so the field order and
        /// sizes must match.
        /// </summary>
        protected struct pollfd
        {
            public int fd;
            public short events;
            public short revents;
        }

        protected bool m_exit = false;
        protected readonly Thread m_thread;

        [DllImport("/lib/libc.so.6", SetLastError = true)]
        protected static extern int tcgetattr(int fd, IntPtr termiosPtr);

        [DllImport("/lib/libc.so.6", SetLastError = true)]
        protected static extern int tcsetattr(int fd, int optional_actions, IntPtr termiosPtr);

        [DllImport("/lib/libc.so.6", SetLastError = true)]
        protected static extern int poll(IntPtr fds, int nfds, int timeout);

        [DllImport("/lib/libc.so.6", SetLastError = true)]
        protected static extern int read(int fd, byte[] data, int dataLen);

        [DllImport("/lib/libc.so.6", SetLastError = true)]
        protected static extern int open([MarshalAs(UnmanagedType.LPStr)] string pathname, int flags);

        [DllImport("/lib/libc.so.6", SetLastError = true)]
        protected static extern int close(int fd);

        public string PortName { get; private set; }

        public PortDevice(string portName)
        {
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentException("portName");
            }

            PortName = portName;

            // The thread starts inside the constructor, so OnBytesReaded can run before the caller
            // has attached any event handlers.
            m_thread = new Thread(ThreadProc);
            m_thread.Name = "PortDevice (" + portName + ")";
            m_thread.Start();
        }
        private void DisableICANON(int fd)
        {
            //struct termios
            //{
            //  uint c_iflag;		/* input mode flags */
            //  uint c_oflag;		/* output mode flags */
            //  uint c_cflag;     /* control mode flags */
            //  uint c_lflag;		/* local mode flags */
            //};

            var structSize = 1024;
            // The buffer is sized well above termios so that tcgetattr has room for the whole
            // structure.
            IntPtr termIos = Marshal.AllocHGlobal(structSize);
            if (tcgetattr(fd, termIos) != 0)
            {
                Logger.Error($"can't get tty settings. {Marshal.GetLastWin32Error()}");
                Marshal.FreeHGlobal(termIos);
                return;
            }

            unsafe
            {
                // c_lflag is the fourth uint, hence offset 3. Clearing bit 0x2 (ICANON) makes
                // reads return bytes as they arrive instead of waiting for a full line.
                uint* lflag = ((uint*)termIos.ToPointer()) + 3;

                *lflag = (*lflag) & ~(uint)0x00000002;
            }

            // Action 0 (TCSANOW) applies the change immediately. A failure here or in tcgetattr is
            // only logged, and reading goes on with the old settings.
            int ret = tcsetattr(fd, 0, termIos);

            Marshal.FreeHGlobal(termIos);

            if (ret != 0)
            {
                Logger.Error($"can't set tty settings. {Marshal.GetLastWin32Error()}");
                return;
            }

            Logger.Trace("ICANON for device was disabled");
        }

        private unsafe void ThreadProc()
        {
            Logger.Trace("thread started");
            // Each read returns at most 10 bytes, so longer input reaches OnBytesReaded over
            // several calls.
            byte[] arr = new byte[10];
            int fd = -1;
            try
            {
                fd = open(PortName, O_RDONLY);
                if (fd < 0)
                {
                    Logger.Error($"can't open device. {Marshal.GetLastWin32Error()}");
                    return;
                }

                DisableICANON(fd);

                pollfd fds = new pollfd() { fd = fd, events = 0x0001, revents = 0 };

                while (!m_exit)
                {
                    // 0x0001 is POLLIN, readiness to read. The 500 ms timeout limits how long
                    // m_exit goes unchecked while the port is idle.
                    fds.events = 0x0001;

                    int pollRet = poll(new IntPtr(&fds), 1, 500);
                    if (pollRet == -1)
                    {
                        var err = Marshal.GetLastWin32Error();
                        // Error 4 is EINTR: a signal interrupted poll, so the call is simply
                        // retried.
                        if (err == 4)
                        {
                            continue;
                        }

                        Logger.Error(string.Format("can't read from device. poll res {0}", err));
                        break;
                    }

                    // A timeout has no data to read; a read on a device opened blocking would wait
                    // for data and leave m_exit unchecked.
                    if (pollRet == 0)
                    {
                        continue;
                    }

                    var readed = read(fd, arr, arr.Length);
                    // Zero means end of file and a negative value means an error. Either one ends
                    // the thread, and finally closes the descriptor.
                    if (readed < 1)
                    {
                        Logger.Trace(string.Format("read from device return {0}. Exiting from thread", readed));
                        break;
                    }
                    OnBytesReaded(arr, 0, readed);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            finally
            {
                if (fd >= 0)
                {
                    close(fd);
                }
            }
        }

        protected abstract void OnBytesReaded(byte[] data, int offset, int len);

        public void Dispose()
        {
            m_exit = true;
            if (m_thread != null)
            {
                // Join waits up to 5000 ms, which covers several 500 ms poll cycles. A thread
                // stuck in read or in a handler is aborted.
                if (!m_thread.Join(5000))
                {
                    m_thread.Abort();
                }
            }
        }
    }
}
