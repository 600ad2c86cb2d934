/*
 * Keeps the application's settings as string key-value pairs in one lazily created instance,
 * loaded from an XML file whose root's child elements are the keys. Typed properties parse the
 * stored strings on each read and fall back to a default when a key is missing or unparsable. On
 * write they format the value back to a string, store it through the private indexer, which
 * rewrites the whole file, and then raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using JalteTo.Intermec.Gui.Forms;
using System.Xml.Linq;
using JalteTo.Logs;

namespace SimplePackingPrinter
{
    public class Settings : INotifyPropertyChanged
    {
        public enum WeightProcessors
        {
            Bizerba,
            ZeroRequeired
        }
        public const string ScaleIdName = "ScaleId";
        public const string PrintByStableName = "PrintByStable";
        public const string MinStableWeightName = "MinStableWeight";
        public const string PrintOnScannerName = "PrintOnScanner";
        public const string WeightProcessorName = "WeightProcessor";
        /// <summary>
        /// Holds raw strings keyed by the constant names above; the same names serve as XML element
        /// names in the file.
        /// </summary>
        private readonly Dictionary<string, string> m_settings = new Dictionary<string, string>();

        

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName, object newValue)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static Settings mS_Settings;

        public decimal MinStableWeight
        {
            get
            {
                decimal val;
                // A missing key parses "0.0" and a malformed value gives 0, so the minimum
                // defaults to zero; the setter writes with the same FormatInfo, which keeps the
                // stored text parseable.
                if (!decimal.TryParse(Instance[MinStableWeightName] ?? "0.0", NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                            NumericInputForm.FormatInfo, out val))
                    val = 0.0m;
                return val;
            }
            set
            {
                Instance[MinStableWeightName] = value.ToString(NumericInputForm.FormatInfo);
                OnPropertyChanged(MinStableWeightName, value);
            }
        }

        public bool PrintOnScanner
        {
            get
            {
                bool val;
                // Missing or unparsable values read as false; the setter writes bool.ToString,
                // which bool.TryParse reads back.
                if (!bool.TryParse(Instance[PrintOnScannerName] ?? "False", out val))
                    val = false;
                return val;
            }
            set
            {
                Instance[PrintOnScannerName] = value.ToString();
                OnPropertyChanged(PrintOnScannerName, value);
            }
        }

        public bool PrintByStable
        {
            get
            {
                bool val;
                if (!bool.TryParse(Instance[PrintByStableName] ?? "False", out val))
                    val = false;
                return val;
            }
            set
            {
                Instance[PrintByStableName] = value.ToString();
                OnPropertyChanged(PrintByStableName, value);
            }
        }

        /// <summary>
        /// Идентификатор выбранных весов
        /// </summary>
        public string ScaleId
        {
            get => Instance[ScaleIdName];
            set
            {
                Instance[ScaleIdName] = value;
                OnPropertyChanged(ScaleIdName, value);
            }
        }

        public WeightProcessors WeightProcessor
        {
            get
            {
                try
                {
                    // A missing key passes null to Enum.Parse, which throws; that and any unknown
                    // name are caught and fall back to the first member.
                    return (WeightProcessors)Enum.Parse(typeof(WeightProcessors), Instance[WeightProcessorName]);
                }
                catch (Exception)
                {
                    Logger.Trace($"Can't parse value {Instance[WeightProcessorName] ?? "null"} as WeightProcessors. Return WeightProcessors.Bizerba");
                    return WeightProcessors.Bizerba;
                }
            }
            set
            {
                Instance[WeightProcessorName] = Enum.GetName(typeof(WeightProcessors), value);
                OnPropertyChanged(WeightProcessorName, value);
            }
        }

        private readonly String m_fileSettingsPath = "/home/user/.sp_settings.xml";

        private Settings()
        {
            // Without a file the dictionary starts empty and every property returns its default.
            if (!File.Exists(m_fileSettingsPath))
                return;
            XDocument xDoc;
            using (var reader = File.OpenText(m_fileSettingsPath))
            {
                xDoc = XDocument.Load(XmlReader.Create(reader));
            }

            foreach (var element in xDoc.Root.Elements().Select(x => new {x.Name.LocalName, x.Value}))
                m_settings.Add(element.LocalName, element.Value);
        }

        public static Settings Instance
        {
            // Created on first access; every property reads and writes through this single
            // instance.
            get { return mS_Settings ?? (mS_Settings = new Settings()); }
        }

        private string this[string key]
        {
            get
            {
                if (m_settings.ContainsKey(key))
                    return m_settings[key];
                return null;
            }
            set
            {
                // Adds or replaces the key, then saves every key, not only the changed one.
                if (m_settings.ContainsKey(key))
                    m_settings[key] = value;
                else
                    m_settings.Add(key, value);
                Save();
            }
        }

        public void Save()
        {
            var xDoc = new XDocument();
            var root = new XElement("Settings");

            foreach (var keyValuePair in m_settings)
            {
                var xElement = new XElement(keyValuePair.Key, keyValuePair.Value);
                root.Add(xElement);
            }
            xDoc.Add(root);

            try
            {
                // Creates the parent directory if needed; any failure is logged rather than
                // thrown, so the new value stays in memory even when the file was not written.
                var dir = new DirectoryInfo(Path.GetDirectoryName(m_fileSettingsPath));
                if (!dir.Exists)
                {
                    dir.Create();
                }
                xDoc.Save(m_fileSettingsPath);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
