/*
 * Main screen of the packing app. It shows the live scale weight and prints portion labels when
 * the weight processor raises Print or when the scanner reads something. The scale and scanner
 * callbacks only post events to Application, so weight display, processing and printing all happen
 * in OnEvent. The menu and settings buttons open forms and act on them after Show returns. After
 * the menu a container label may be printed, and after settings the weight processor is built
 * again from the new settings.
 */
using System;
using System.Globalization;
using System.Linq;
using Common;
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;
using JalteTo.Intermec.Scanner;
using JalteTo.ScaleLib.Scale;
using SimplePackingPrinter.Model;
using SimplePackingPrinter.Print;
using SimplePackingPrinter.WeightProcessors;

namespace SimplePackingPrinter
{
    /// <summary>
    /// Главный экран: текущий вес, печать этикеток порций по весам или по сканеру, меню и
    /// настройки.
    /// </summary>
    public class MainForm : Form
    {
        public const string PortionLabel = "Portion";
        public const string ContainerLabel = "Container";
        private const string ScalePort = "/dev/ttyS0";

        private readonly Project m_project;
        private readonly ScaleWeightReceiver m_scaleReceiver = new ScaleWeightReceiver { ScalePort = ScalePort };
        private readonly ScannerDataReceiver m_scannerReceiver = new ScannerDataReceiver();
        private IWeightProcessor m_weightProcessor;
        private Label m_weightLabel;

        public MainForm(Project project)
        {
            m_project = project;
            Caption = "ФАСОВКА";
            // Must exist before the first WeightChangedEvent reaches OnEvent, which calls it
            // unconditionally.
            CreateWeightProcessor();

            m_scaleReceiver.WeightChanged += (sender, args) => Application.PostEvent(new WeightChangedEvent(args.WeightInfo));
            PropertyBinding.Bind(Settings.Instance, nameof(Settings.ScaleId), m_scaleReceiver, nameof(ScaleWeightReceiver.ScaleId)).Refresh();

            m_scannerReceiver.Scanned += (sender, args) => Application.PostEvent(new ScannerEvent(args.Data));
            // The first HID device found, or null when there is none.
            m_scannerReceiver.Device = HIDInputDeviceEnumerator.GetDevices().FirstOrDefault();
        }

        protected override void BuildLayout(FormLayoutBuilder builder)
        {
            m_weightLabel = builder.AddLabel(1, 1, 1);
            // Follows AddLabel because ShowWeight writes m_weightLabel; "ВЕС: ---" stays until the
            // first reading arrives.
            ShowWeight(null);
            var menuButton = builder.AddButton(2, 1, 1);
            menuButton.Text = "МЕНЮ";
            menuButton.Click += MenuButtonOnClick;
            var settingsButton = builder.AddButton(3, 1, 1);
            settingsButton.Text = "НАСТРОЙКИ";
            settingsButton.Click += SettingsButtonOnClick;
        }

        protected override bool OnEvent(IEvent evt)
        {
            var weightChanged = evt as WeightChangedEvent;
            if (weightChanged != null)
            {
                ShowWeight(weightChanged.WeightInfo);
                // Every reading is shown and fed to the processor, which alone decides when to
                // raise Print.
                m_weightProcessor.AddWeight(weightChanged.WeightInfo);
                return true;
            }
            var scanned = evt as ScannerEvent;
            if (scanned != null)
            {
                // A scan with printing turned off, or before the processor has a weight, is
                // swallowed without printing.
                if (Settings.Instance.PrintOnScanner && m_weightProcessor.Weight != null)
                    PrintLabel(PortionLabel, m_weightProcessor.Weight.Weight);
                return true;
            }
            return false;
        }

        protected override bool OnInputEvent(InputEvent evt)
        {
            var keyUp = evt as KeyUpEvent;
            // Only a PrintFeed key-up feeds paper; a feed error is shown in a dialog and the key
            // still counts as handled.
            if (keyUp == null || keyUp.Key != Keys.PrintFeed)
                return false;
            try
            {
                Engine.Instance.FormFeed();
            }
            catch (PrintException ex)
            {
                ShowPrintError(ex);
            }
            return true;
        }

        protected override void OnClosed()
        {
            m_scaleReceiver.Stop();
            m_scannerReceiver.Stop();
        }

        private void CreateWeightProcessor()
        {
            var minWeight = Settings.Instance.MinStableWeight;
            // Only the Bizerba setting picks BizerbaLikeWeightProcessor, and every other value
            // picks ZeroWeightRequiredProcessor; both get MinStableWeight.
            m_weightProcessor = Settings.Instance.WeightProcessor == Settings.WeightProcessors.Bizerba
                ? new BizerbaLikeWeightProcessor(minWeight)
                : new ZeroWeightRequiredProcessor(minWeight);
            m_weightProcessor.Print += WeightProcessorOnPrint;
        }

        private void WeightProcessorOnPrint(object sender, WeightProcessorPrintEventArgs args)
        {
            // With PrintByStable off, the processor keeps running but its Print events print
            // nothing.
            if (Settings.Instance.PrintByStable)
                PrintLabel(PortionLabel, args.Weight.Weight);
        }

        private void ShowWeight(WeightInfo weightInfo)
        {
            // Example: a weight of 1.5 shows "ВЕС: 1.500 " plus the unit's enum name, with nothing
            // after the space when the unit is Unknown.
            m_weightLabel.Text = weightInfo == null
                ? "ВЕС: ---"
                : string.Format(CultureInfo.InvariantCulture, "ВЕС: {0:0.000} {1}", weightInfo.Weight,
                    weightInfo.WeightUnit == WeightUnit.Unknown ? string.Empty : weightInfo.WeightUnit.ToString());
        }

        /// <summary>
        /// Prints the label of that kind with the weight; a portion label counts in every counter.
        /// </summary>
        private void PrintLabel(string kind, decimal weight)
        {
            var label = m_project.GetLabel(kind);
            // A project without a template of this kind prints nothing and leaves the counters
            // unchanged.
            if (label == null)
                return;
            // Set before printing so that items whose Source is "Weight" read this value through
            // GetSourceValue.
            m_project.Weight = weight;
            try
            {
                Engine.Instance.Print(label, 1);
                // Counters move only after a successful portion print, e.g. from 4 to 5; container
                // labels and failed prints leave them unchanged.
                if (kind == PortionLabel)
                    m_project.UserCounters.ForEach(x => x.Value++);
            }
            catch (PrintException ex)
            {
                ShowPrintError(ex);
            }
        }

        private void ShowPrintError(PrintException ex)
        {
            Dialog.ShowDialog(this, "Ошибка печати: " + ex.PrintState, DialogButtons.Ok);
        }

        private void MenuButtonOnClick(object sender, EventArgs args)
        {
            var menu = new BoxMenuForm(m_project);
            menu.Show();
            // Redraws this form after the menu has closed.
            Update();
            if (menu.ClosePallet)
                PrintLabel(ContainerLabel, m_project.Weight);
        }

        private void SettingsButtonOnClick(object sender, EventArgs args)
        {
            new GeneralSettingsForm().Show();
            Update();
            // Rebuilt so that changed processor type or minimum weight take effect; whatever the
            // old processor had gathered is dropped.
            CreateWeightProcessor();
        }
    }
}
