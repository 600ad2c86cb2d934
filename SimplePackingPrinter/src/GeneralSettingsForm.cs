/*
 * Shows four buttons that edit the shared Settings instance: print on stabilisation, print mode,
 * minimum stable weight and print on scan. Each click flips or replaces one setting and then
 * rewrites its own button text. Each Settings setter saves the file immediately, so no separate
 * save step is needed. The button fields are set in BuildLayout, and the update methods depend on
 * that having run.
 */
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Forms;
using System;

namespace SimplePackingPrinter
{
    /// <summary>
    /// Общие настройки
    /// </summary>
    public class GeneralSettingsForm : Form
    {
        private void OnPrintOnScannerButton_Click(object sender, EventArgs args)
        {
            Settings.Instance.PrintOnScanner = !Settings.Instance.PrintOnScanner;
            UpdatePrintOnScannerButton();
        }

        private void OnPrintByStable_Click(object sender, EventArgs args)
        {
            Settings.Instance.PrintByStable = !Settings.Instance.PrintByStable;
            UpdatePrintByStableButton();
        }


        private void OnMinStableWeight_Click(object sender, EventArgs args)
        {
            // The current minimum is passed in as the starting value, and whatever decimal comes
            // back is stored.
            var minWeight =
                NumericInputForm.GetDecimal(this, "ВВЕДИТЕ МИНИМАЛЬНЫЙ ВЕС", Settings.Instance.MinStableWeight);
            Settings.Instance.MinStableWeight = minWeight;
            UpdateMinStableWeightButton();
        }

        private void UpdatePrintByStableButton()
        {
            m_printByStableButton.Text = Button.FormatButton("Печать по стабилиз.:", Settings.Instance.PrintByStable ? "ВКЛ." : "ВЫКЛ.");
        }

        private void UpdateMinStableWeightButton()
        {
            // Formats with the same FormatInfo that Settings uses to store and parse this value,
            // so the shown text matches the saved one.
            m_minStableWeightButton.Text = Button.FormatButton("Мин. вес:", Settings.Instance.MinStableWeight.ToString(NumericInputForm.FormatInfo));
        }

        private void UpdatePrintOnScannerButton()
        {
            m_printOnScannerButton.Text = Button.FormatButton("Печать по сканеру:", Settings.Instance.PrintOnScanner ? "ВКЛ." : "ВЫКЛ.");
        }

        protected override void BuildLayout(FormLayoutBuilder builder)
        {
            // Печать по стабилизации
            m_printByStableButton = builder.AddButton(1, 1, 1);
            m_printByStableButton.Click += OnPrintByStable_Click;
            UpdatePrintByStableButton();
            m_weightProcessorButton = builder.AddButton(2, 1, 1);
            m_weightProcessorButton.Click += WeightProcessorButtonOnClick;
            UpdateWeightProcessorButton();

            m_minStableWeightButton = builder.AddButton(3, 1, 1);
            m_minStableWeightButton.Click += OnMinStableWeight_Click;
            UpdateMinStableWeightButton();
            // Печать по сканеру
            m_printOnScannerButton = builder.AddButton(4, 1, 1);
            m_printOnScannerButton.Click += OnPrintOnScannerButton_Click;
            UpdatePrintOnScannerButton();
        }

        private void UpdateWeightProcessorButton()
        {
            // The first WeightProcessors member gets the first label and any other value gets the
            // second.
            m_weightProcessorButton.Text = Button.FormatButton("Реж. печати:", Settings.Instance.WeightProcessor == Settings.WeightProcessors.Bizerba ? "Простой" : "Проход через 0");
        }

        private void WeightProcessorButtonOnClick(object sender, EventArgs eventArgs)
        {
            // Only two modes exist, so the click flips between them.
            Settings.Instance.WeightProcessor = Settings.Instance.WeightProcessor == Settings.WeightProcessors.Bizerba
                ? Settings.WeightProcessors.ZeroRequeired
                : Settings.WeightProcessors.Bizerba;
            UpdateWeightProcessorButton();
        }

        public GeneralSettingsForm()
        {
            Caption = "НАСТРОЙКИ. ОБЩИЕ";
        }

        private Button m_printByStableButton;
        private Button m_minStableWeightButton;
        private Button m_printOnScannerButton;
        private Button m_weightProcessorButton;
    }
}
