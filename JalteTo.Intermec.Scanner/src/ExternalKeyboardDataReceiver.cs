/*
 * Keeps one ExternalKeyboard reader per port of the chosen HID device and routes their key events
 * to KeyPressedEvent subscribers. Setting Device disposes the readers of the previous device and
 * starts new ones for the new one. Stop disposes the current readers but leaves the list and
 * Device as they are.
 */
using System;
using System.Collections.Generic;

namespace JalteTo.Intermec.Scanner
{
    public class ExternalKeyboardDataReceiver
    {
        private readonly List<ExternalKeyboard> m_keyboards = new List<ExternalKeyboard>();
        private HIDInputDevice m_device;

        /// <summary>
        /// Each reader gets a copy of this event's current handlers when Device is set, so handlers
        /// must be attached before that; handlers added later are not forwarded.
        /// </summary>
        public event EventHandler<ExternalKeyboardEventArgs> KeyPressedEvent;
        public HIDInputDevice Device
        {
            get
            {
                return m_device;
            }

            set
            {
                // Reassigning the same device does nothing, so the running readers are not
                // restarted.
                if (m_device == value)
                {
                    return;
                }

                if (m_device != null)
                {
                    JalteTo.Logs.Logger.Trace($"{nameof(ExternalKeyboardDataReceiver)}: Unsubscribing from the device {m_device}");
                    foreach (var keyboard in m_keyboards)
                    {
                        keyboard.ExternalKeyEvent -= KeyPressedEvent;
                        // Dispose waits up to five seconds for each reader's thread to exit.
                        keyboard.Dispose();
                    }

                    m_keyboards.Clear();
                }

                m_device = value;

                if (m_device != null)
                {
                    JalteTo.Logs.Logger.Trace($"{nameof(ExternalKeyboardDataReceiver)}: Subscribing to the device {m_device}");
                    foreach (var port in m_device.Ports)
                    {
                        var newKeyboard = new ExternalKeyboard(port);
                        newKeyboard.ExternalKeyEvent += KeyPressedEvent;
                        m_keyboards.Add(newKeyboard);
                    }
                }
            }
        }

        public void Stop()
        {
            JalteTo.Logs.Logger.Trace("ExternalKeyboardDataReceiver is stopping. Device is " + (m_device?.ToString() ?? "null"));
            foreach (var keyboard in m_keyboards)
            {
                keyboard.ExternalKeyEvent -= KeyPressedEvent;
                keyboard.Dispose();
            }
        }
    }
}
