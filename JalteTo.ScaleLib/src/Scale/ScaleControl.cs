/*
 * Connects one scale driver, found by its id, to a serial port and polls it on a background
 * thread, raising WeightChanged whenever the reading differs from the last one. Start looks up the
 * driver and opens the port with the stored settings, skipping the port for the emulator. It then
 * hands the port's stream to the driver before polling begins. Dispose stops the poll thread
 * first, then detaches the driver's stream and closes the port. The event is raised on the poll
 * thread, not on the caller's.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace JalteTo.ScaleLib.Scale
{
    public class ScaleControl : IDisposable
    {
        public event EventHandler<WeightChangedEventArgs> WeightChanged;
        private IScale m_iscale;
        private SerialPort m_serialPort;

        public WeightInfo Weight { get; private set; }

        private readonly AutoResetEvent m_exitEvent = new AutoResetEvent(false);
        private Thread m_thread;
        private bool m_started;

        public readonly string ScaleId;
        public readonly string ScalePort;
        public readonly int BaudRate;
        public readonly StopBits StopBits;
        public readonly Parity Parity;
        public readonly int DataBits;

        /// <summary>
        /// Polls every 100 ms until Dispose signals the exit event. A reading that goes from a
        /// value to null counts as a change: Weight.Equals(null) is false, so Weight becomes null
        /// and subscribers get null. Two nulls in a row raise nothing.
        /// </summary>
        private void ThreadProc()
        {
            while (true) {
                if (m_exitEvent.WaitOne(100)) {
                    return;
                }
                var nWeight = m_iscale.GetWeightInfo();

                if (Weight != null) {
                    if (Weight.Equals(nWeight)) {
                        continue;
                    } 
                } else if (nWeight == null) {
                    continue;
                }                

                Weight = nWeight;
                WeightChanged?.Invoke(this, new WeightChangedEventArgs(Weight));
            }
        }

        /// <summary>
        /// Defaults to 9600 baud, one stop bit, no parity and 8 data bits.
        /// </summary>
        public ScaleControl(string scaleId, string scalePort)
           : this(scaleId, scalePort, 9600, StopBits.One, Parity.None, 8) {
        }

        public ScaleControl(string scaleId, string scalePort, int baudRate, StopBits stopBits, Parity parity, int dataBits) {
            BaudRate = baudRate;
            StopBits = stopBits;
            Parity = parity;
            DataBits = dataBits;
            ScaleId = scaleId;
            ScalePort = scalePort;
        }

        public void Start()
        {
            m_iscale = ScaleEnumerator.GetScaleById(ScaleId);
            if (ScalePlugins.Emulator.Scale.EmulatorId == m_iscale.Id) {
                m_thread = new Thread(ThreadProc) {
                    Name = "ScaleControl"
                };
                m_thread.Start();
                return;
            }

            m_serialPort = new SerialPort(ScalePort) {
                BaudRate = BaudRate,
                StopBits = StopBits,
                Parity = Parity,
                DataBits = DataBits,
            };
            m_serialPort.Open();
            m_iscale.SetStream(m_serialPort.BaseStream);
            m_thread = new Thread(ThreadProc) {
                Name = "ScaleControl"
            };
            m_thread.Start();
        }

        public void Dispose()
        {
            m_exitEvent.Set();

            m_thread?.Join();
            m_exitEvent.Close();
            m_iscale?.SetStream(null);
            m_serialPort?.Close();
        }
    }
}
