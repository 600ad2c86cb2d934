/*
 * Keeps one ScaleControl running for the current port and scale id, and replaces it whenever
 * either setting changes. It forwards that control's WeightChanged events with itself as sender.
 * Assigning an unchanged value does nothing; any other assignment stops the old control before a
 * new one may start.
 */
using System;
using System.Diagnostics;
using JalteTo.Logs;
using JalteTo.ScaleLib.ScalePlugins;

namespace JalteTo.ScaleLib.Scale
{
    public class ScaleWeightReceiver
    {
        public event EventHandler<WeightChangedEventArgs> WeightChanged;

        private ScaleControl m_scaleControl;
        private string m_scalePort;
        private string m_scaleId;

        public string ScalePort {
            get {
                return m_scalePort;
            }
            set {
                if (m_scalePort == value) {
                    return;
                }

                m_scalePort = value;
                RestartScale();
            }
        }
        
        public string ScaleId {
            get {
                return m_scaleId;
            }
            set {
                if (m_scaleId == value)
                {
                    return;
                }

                m_scaleId = value;
                RestartScale();
            }
        }

        private void RestartScale()
        {
            Stop();                       
            // Nothing starts without both a port and an id, except the emulator, which needs no
            // port. The emulator's id must match the Guid's default string form (lowercase,
            // hyphens, no braces), so a braced or uppercase id is treated as a real scale.
            if (string.IsNullOrEmpty(ScalePort) || string.IsNullOrEmpty(ScaleId)) {
                if (ScaleId != ScalePlugins.Emulator.Scale.EmulatorId.ToString()) 
                    return;
            }

            m_scaleControl = new ScaleControl(ScaleId, ScalePort);
            m_scaleControl.WeightChanged += ScaleControlOnWeightChanged;
            // A failed Start is only traced; the control stays assigned, so a later Stop still
            // disposes it.
            try {
                m_scaleControl.Start();
            } catch (Exception ex) {
                Logger.Trace(string.Format("Can't start scale {0} on {1}. {2}", ScaleId, ScalePort, Logger.FormatException(ex, false)));
            }
        }

        public void Stop() {
            if (m_scaleControl != null)
            {
                m_scaleControl.WeightChanged -= ScaleControlOnWeightChanged;
                m_scaleControl.Dispose();
            }
            m_scaleControl = null;
        }

        private void ScaleControlOnWeightChanged(object sender, WeightChangedEventArgs weightChangedEventArgs)
        {
            WeightChanged?.Invoke(this, weightChangedEventArgs);
        }
    }
}
