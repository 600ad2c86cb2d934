/*
 * Keeps one Scanner reader per port of the chosen HID device and forwards their decoded lines to
 * Scanned subscribers. Setting Device disposes the old readers before creating new ones. Stop
 * disposes the current readers but leaves the list and Device unchanged.
 */
using System;
using System.Collections.Generic;

namespace JalteTo.Intermec.Scanner
{
    public class ScannerDataReceiver
    {
        private readonly List<Scanner> m_scanners = new List<Scanner>();
        private HIDInputDevice m_device;

        /// <summary>
        /// Readers receive a copy of this event's handlers at the moment Device is set, so
        /// subscribe first; handlers added afterwards see no scans.
        /// </summary>
        public event EventHandler<ScannerEventArgs> Scanned;
        public HIDInputDevice Device
        {
            get
            {
                return m_device;
            }

            set
            {
                // Setting the same device again keeps the running readers.
                if (m_device == value)
                {
                    return;
                }
                
                if (m_device != null)
                {
                    JalteTo.Logs.Logger.Trace($"{nameof(ScannerDataReceiver)}: Unsubscribing from the device {m_device}");
                    foreach (var scan in m_scanners)
                    {
                        scan.Scanned -= Scanned;
                        scan.Dispose();
                    }

                    // After the list is cleared, setting Device to null leaves no readers running.
                    m_scanners.Clear();
                }

                m_device = value;

                if (m_device != null)
                {
                    JalteTo.Logs.Logger.Trace($"{nameof(ScannerDataReceiver)}: Subscribing to the device {m_device}");
                    foreach (var port in m_device.Ports)
                    {
                        var newScanner = new Scanner(port);
                        newScanner.Scanned += Scanned;
                        m_scanners.Add(newScanner);
                    }
                }
            }
        }

        public void Stop()
        {
            JalteTo.Logs.Logger.Trace("ScannerDataReceiver is stopping. Device is " + (m_device?.ToString() ?? "null"));
            foreach (var scan in m_scanners)
            {
                scan.Scanned -= Scanned;
                scan.Dispose();
            }
        }
    }
}
