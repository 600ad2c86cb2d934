/*
 * Drives the program's forms as an operator would. Each test builds a form, or a HostForm that
 * shows a dialog through Begin, then waits for captions and focus and presses keys or posts scans.
 * Objects made in the factory are kept in locals, so the checks after Run can read what the script
 * left in the project, in the menu flags or in the saved settings file.
 */
using System.Linq;
using System.Xml.Linq;
using Common;
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Events;
using SimplePackingPrinter;
using Tests.Gui;
using Tests.Printer;
using Xunit;
using static Tests.Gui.GuiHost;

namespace Tests.Program
{
    /// <summary>The program's screens on the stand-in device, driven by keys and scans.</summary>
    public class ScreenTests
    {
        /// <summary>
        /// Builds the expected button text with the Button control's own FormatButton, so the tests
        /// follow however caption and value are joined on screen.
        /// </summary>
        private static string B(string caption, string value)
        {
            return JalteTo.Intermec.Gui.Controls.Button.FormatButton(caption, value);
        }

        /// <summary>
        /// Gives the forms a barcode read as a posted ScannerEvent, for steps where a form must
        /// react to a scan rather than to a key.
        /// </summary>
        private static void Scan(string code)
        {
            Application.PostEvent(new ScannerEvent(code));
        }

        [Fact]
        public void MenuButtonsFollowTheProjectSettingsAndClosePallet()
        {
            var project = TestProject.Load();
            BoxMenuForm menu = null;
            Run(() => menu = new BoxMenuForm(project), form =>
            {
                WaitForScreen("МЕНЮ МАРКИРОВКИ");
                // With the default project all five items appear, and the operator button carries
                // its not-selected value.
                foreach (var text in new[] { "ЗАКРЫТЬ ПАЛЛЕТ", B("ОПЕРАТОР:", "Не выбран"), "ВЫБОР ТАРЫ", "ПЕРЕМЕННЫЕ", "СЧЕТЧИКИ" })
                    WaitForScreen(text);
                // Focus starts on the first item, so the blue button chooses closing the pallet,
                // which must set only ClosePallet.
                WaitFocused(form, "ЗАКРЫТЬ ПАЛЛЕТ");
                Press(Keys.BlueButton);
            });
            Assert.True(menu.ClosePallet);
            Assert.False(menu.OperatorUpdated);

            // With container and operator switched off in the project XML, the pallet and operator
            // items must vanish. Focus falls on the tara item, now the first, and Back leaves
            // without a choice.
            project = TestProject.Load(TestProject.Xml(containerEnabled: false, operatorEnabled: false));
            Run(() => new BoxMenuForm(project), form =>
            {
                WaitForScreen("ВЫБОР ТАРЫ");
                WaitFocused(form, "ВЫБОР ТАРЫ");
                Assert.DoesNotContain(ScreenLines(), l => l.Contains("ПАЛЛЕТ") || l.Contains("ОПЕРАТОР"));
                Press(Keys.Back);
            });
        }

        [Fact]
        public void OperatorChangeClosesTheMenu()
        {
            var project = TestProject.Load();
            BoxMenuForm menu = null;
            Run(() => menu = new BoxMenuForm(project), form =>
            {
                WaitFocused(form, "ЗАКРЫТЬ ПАЛЛЕТ");
                // Down reaches the operator button and blue opens the operator list on its first
                // entry.
                Press(Keys.Down, Keys.BlueButton);
                WaitForScreen("СМЕНА ОПЕРАТОРА");
                WaitFocused(form, "Иванов");
                // Down and blue choose the second operator, whose name is checked once the menu
                // has closed.
                Press(Keys.Down, Keys.BlueButton);
            });
            // Choosing an operator closes the menu with OperatorUpdated set and ClosePallet left
            // false.
            Assert.True(menu.OperatorUpdated);
            Assert.False(menu.ClosePallet);
            Assert.Equal("Петров", project.SelectedOperator["Name"]);
        }

        [Fact]
        public void OperatorListTakesAScanAndMustSelect()
        {
            var project = TestProject.Load();
            Run(() => new HostForm(), host =>
            {
                // Begin starts the dialog over the host from the script and returns a handle whose
                // Done tells when Show has returned.
                var shown = Begin(() => SelectOperatorForm.Show(host, project));
                WaitForScreen("СМЕНА ОПЕРАТОРА");
                WaitFocused(host, "Иванов");
                // Neither Back nor a code that matches no operator may close the list, so Done
                // must still be unset 500 ms after both.
                Press(Keys.Back);
                Scan("2000000000099");
                Assert.False(shown.Done.Wait(500));
                // A code matching the second operator selects it and closes the list, and End is
                // called before the name is checked.
                Scan("2000000000022");
                End(shown);
                Assert.Equal("Петров", project.SelectedOperator["Name"]);
                Press(Keys.Back);
            });
        }

        [Fact]
        public void TaraFormSetsDefaultChosenAndScannedTara()
        {
            var project = TestProject.Load();
            // The pallet tara starts from the first Containers row, whose name the pallet button
            // must show. Choosing the default later can then be seen to clear it to null.
            project.SelectedContainerTara = project.DataSet.Tables["Containers"].Rows[0];
            Run(() => new BoxTaraForm(project), form =>
            {
                WaitForScreen("ВЫБОР ТАРЫ");
                WaitFocused(form, B("ПОРЦИЯ:", "По умолчанию"));
                Press(Keys.BlueButton);
                WaitForScreen("ТАРА ДЛЯ ПОРЦИИ");
                WaitFocused(form, "По умолчанию");
                Press(Keys.Down, Keys.BlueButton);
                WaitForScreen(B("ПОРЦИЯ:", "Ящик"));

                Press(Keys.Down);
                WaitFocused(form, B("ЯЩИК:", "По умолчанию"));
                Press(Keys.BlueButton);
                WaitForScreen("ТАРА ДЛЯ ЯЩИКА");
                Scan("T2"); // selects, and the form stays open
                // Blue confirms the scanned entry and closes the list.
                Press(Keys.BlueButton);
                WaitForScreen(B("ЯЩИК:", "Лоток"));

                Press(Keys.Down);
                WaitFocused(form, B("ПАЛЛЕТ:", "Ящик"));
                Press(Keys.BlueButton);
                WaitForScreen("ТАРА ДЛЯ ПАЛЛЕТА");
                WaitFocused(form, "Ящик");
                // Up from the preset entry reaches the default, which must set
                // SelectedContainerTara to null rather than to a row.
                Press(Keys.Up, Keys.BlueButton);
                WaitForScreen(B("ПАЛЛЕТ:", "По умолчанию"));
                Press(Keys.Back);
            });
            Assert.Equal("Ящик", project.SelectedPortionTara["Name"]);
            Assert.Equal("Лоток", project.SelectedBoxTara["Name"]);
            Assert.Null(project.SelectedContainerTara);
        }

        [Fact]
        public void VariableIsEditedThroughNumericInput()
        {
            var project = TestProject.Load();
            Run(() => new HostForm(), host =>
            {
                // The title passed to Show is joined onto the list caption, and each entry shows
                // its name and value.
                var shown = Begin(() => VariableCollectionEditorForm.Show(host, "ПО ЗАПРОСУ", project.UserRequestVariables));
                WaitForScreen("ПЕРЕМЕННЫЕ ПО ЗАПРОСУ");
                WaitFocused(host, "Партия: 12.5");
                Press(Keys.BlueButton);
                WaitForScreen("ПЕРЕННАЯ: Партия");
                // The numeric input opens on the digit key 5. Blue types it, then two Downs and
                // two Rights reach OK, so 12.5 is replaced by 5.
                WaitFocused(host, "5");
                Press(Keys.BlueButton, Keys.Down, Keys.Down, Keys.Right, Keys.Right);
                WaitFocused(host, "OK");
                Press(Keys.BlueButton);
                WaitForScreen("Партия: 5");
                Press(Keys.Back);
                End(shown);
                Press(Keys.Back);
            });
            // The edit must reach the project's variable as the decimal 5, not only the list text.
            Assert.Equal(5m, project.UserRequestVariables[0].Value);
        }

        [Fact]
        public void CounterIsResetOnlyOnYes()
        {
            var project = TestProject.Load();
            Run(() => new HostForm(), host =>
            {
                var shown = Begin(() => CountersEditorForm.Show(host, "СЧЕТЧИКИ ПО ЗАПРОСУ", project.UserCounters));
                WaitFocused(host, "Этикеток: 7");
                Press(Keys.BlueButton);
                WaitForScreen("Сбросить счетчик?");
                WaitFocused(host, "ДА");
                // Right moves off the yes answer. Choosing the other answer must close the
                // question and leave the counter at 7.
                Press(Keys.Right, Keys.BlueButton);
                WaitGone("Сбросить счетчик?");
                Assert.Equal(7, project.UserCounters[0].Value);
                Press(Keys.BlueButton);
                WaitForScreen("Сбросить счетчик?");
                WaitFocused(host, "ДА");
                // Yes resets the counter, and the list must show 0 at once.
                Press(Keys.BlueButton);
                WaitGone("Сбросить счетчик?");
                WaitFocused(host, "Этикеток: 0");
                Press(Keys.Back);
                End(shown);
                Press(Keys.Back);
            });
            Assert.Equal(0, project.UserCounters[0].Value);
        }

        [Fact]
        public void EachSettingsButtonSwitchesItsSettingAndSavesIt()
        {
            // A freshly read Settings is set to known values, so each button starts from a known
            // text whatever earlier tests left.
            var settings = SettingsAndBindingTests.ReadAgain();
            settings.PrintByStable = true;
            settings.WeightProcessor = Settings.WeightProcessors.Bizerba;
            settings.MinStableWeight = 0.5m;
            settings.PrintOnScanner = false;
            Run(() => new GeneralSettingsForm(), form =>
            {
                WaitFocused(form, B("Печать по стабилиз.:", "ВКЛ."));
                Press(Keys.BlueButton);
                WaitFocused(form, B("Печать по стабилиз.:", "ВЫКЛ."));
                // Down and blue switch the weight processor away from Bizerba. The button then
                // names the mode saved as ZeroRequeired.
                Press(Keys.Down, Keys.BlueButton);
                WaitFocused(form, "Реж. печати: Проход через 0");
                Press(Keys.Down, Keys.BlueButton);
                WaitForScreen("ВВЕДИТЕ МИНИМАЛЬНЫЙ ВЕС");
                WaitFocused(form, "5");
                // Same key path as in the variable editor: digit 5, then OK, so the minimum weight
                // becomes 5.
                Press(Keys.BlueButton, Keys.Down, Keys.Down, Keys.Right, Keys.Right);
                WaitFocused(form, "OK");
                Press(Keys.BlueButton);
                WaitFocused(form, B("Мин. вес:", "5"));
                Press(Keys.Down, Keys.BlueButton);
                WaitFocused(form, B("Печать по сканеру:", "ВКЛ."));
                Press(Keys.Back);
            });
            // The file is read directly rather than through Settings, so every value checked here
            // must have been written when its button was pressed.
            var saved = XDocument.Load("/home/user/.sp_settings.xml").Root;
            Assert.Equal("False", saved.Element("PrintByStable").Value);
            Assert.Equal("ZeroRequeired", saved.Element("WeightProcessor").Value);
            Assert.Equal("5", saved.Element("MinStableWeight").Value);
            Assert.Equal("True", saved.Element("PrintOnScanner").Value);
        }
    }
}
