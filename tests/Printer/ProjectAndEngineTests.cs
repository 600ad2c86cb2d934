/*
 * Loads the sample project and prints its labels in text form. PRINTER_OUTPUT names a temporary
 * file, and Printed splits it into labels at each LABEL line. Engine.Instance is shared by every
 * test, so the constructor clears its cache and turns demo mode on, and Dispose clears the
 * variable, deletes the file and turns demo mode back on. The tests compare printed lines with the
 * project's item kinds, data sources, demo mode, the cached TextBox image and the printer states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Common.Label;
using Intermec.Printer;
using SimplePackingPrinter.Data;
using SimplePackingPrinter.Print;
using Xunit;

namespace Tests.Printer
{
    public class ProjectAndEngineTests : IDisposable
    {
        private readonly string m_output = Path.Combine(Path.GetTempPath(), "printed-" + Guid.NewGuid() + ".txt");

        public ProjectAndEngineTests()
        {
            // Set before any printing, so each test writes to its own new file.
            Environment.SetEnvironmentVariable("PRINTER_OUTPUT", m_output);
            Engine.Instance.ClearCache();
            Engine.Instance.DemoMode = true;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PRINTER_OUTPUT", null);
            File.Delete(m_output);
            // One test turns demo mode off, so it is turned back on for the next test.
            Engine.Instance.DemoMode = true;
        }

        /// <summary>The printed labels, each as its lines.</summary>
        private List<List<string>> Printed()
        {
            var labels = new List<List<string>>();
            // A missing file means nothing was printed and gives an empty list. Every line after a
            // LABEL marker belongs to that label.
            foreach (var line in File.Exists(m_output) ? File.ReadAllLines(m_output) : new string[0])
            {
                if (line == "LABEL")
                    labels.Add(new List<string>());
                else
                    labels.Last().Add(line);
            }
            return labels;
        }

        [Fact]
        public void LoaderReadsTheProjectAndWritesItsImages()
        {
            TestProject.Write();
            var steps = new List<string>();

            var project = ProjectLoader.LoadProject((progress, text) => steps.Add(progress + " " + text));

            // Progress is reported three times: at 0 and 50 while loading, then once for the
            // images.
            Assert.Equal(new[] { "0 Загрузка проекта...", "50 Загрузка проекта...", "50 Обработка изображений..." }, steps);
            Assert.True(project.ProjectSettings.BoxEnabled && project.ProjectSettings.ContainerEnabled && project.ProjectSettings.OperatorEnabled);
            var operators = project.DataSet.Tables["Operators"];
            Assert.Equal(new[] { "Иванов", "Петров" }, operators.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Name"]));
            Assert.Equal("T2", project.DataSet.Tables["Containers"].Rows[1]["Identifier"]);
            Assert.Equal(12.5m, Assert.Single(project.UserRequestVariables).Value);
            Assert.Equal(7, Assert.Single(project.UserCounters).Value);
            Assert.Equal(new[] { "Portion", "Container" }, project.Labels.Select(l => l.Kind));
            var portion = project.GetLabel("Portion");
            // The Portion label has 8 Text, 2 TextBox and one each of Barcode, Image, Line,
            // Rectangle and Ellipse, 15 in all.
            Assert.Equal(15, portion.Items.Count);
            var barcode = portion.Items.OfType<BarcodeLabelItem>().Single();
            Assert.Equal(("INT2OF5", 80, 3, 4), (barcode.Type, barcode.Height, barcode.WidthEnlargement, barcode.Text.Distance));
            Assert.Equal(90, portion.Items.OfType<TextBoxLabelItem>().Last().Direction);
            var image = portion.Items.OfType<ImageLabelItem>().Single();
            Assert.Equal("/home/user/.sp/images/img1.png", image.ImageFileName);
            // The image item's bytes are written to the file it names, equal to the bytes embedded
            // in the project.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 1, 2, 3 }, File.ReadAllBytes(image.ImageFileName));
        }

        [Fact]
        public void PrintPutsEveryItemAtItsPlaceWithItsSourceValues()
        {
            TestProject.Write();
            var project = ProjectLoader.LoadProject((progress, text) => { });
            var label = project.GetLabel("Portion");
            // The second operator row, the first container row as portion tara and the second as
            // container tara become the sources for those Text items.
            project.SelectedOperator = project.DataSet.Tables["Operators"].Rows[1];
            project.SelectedPortionTara = project.DataSet.Tables["Containers"].Rows[0];
            project.SelectedContainerTara = project.DataSet.Tables["Containers"].Rows[1];
            project.Weight = 1.250m;

            // A count of 2 prints the same label twice, checked below.
            Engine.Instance.Print(label, 2);
            project.Weight = 0.75m;
            project.UserCounters[0].Value = 8;
            Engine.Instance.Print(label, 1);

            var printed = Printed();
            Assert.Equal(3, printed.Count);
            Assert.Equal(printed[0], printed[1]);
            var first = printed[0];
            Assert.Contains("Text 20,40 Вес:", first);
            Assert.Contains("Text 200,40 1.250", first);
            Assert.Contains("Text 20,80 Петров", first);
            Assert.Contains("Text 20,120 Ящик", first);
            // No box tara is selected, so that line has a position and no value.
            Assert.Contains("Text 20,130", first);
            Assert.Contains("Text 20,140 Лоток", first);
            Assert.Contains("Text 20,160 12.5", first);
            Assert.Contains("Text 20,200 7", first);
            // the others are placed from the bottom of the 1200-dot drawing
            Assert.Contains(first, l => l.StartsWith("Image 10,1050 /home/user/.sp/cache/")); // the long TextBox
            // Items with a height are measured from the bottom. The rectangle at Y 700, 40 high,
            // prints at 1200 − 700 − 40 = 460.
            Assert.Contains("TextBox -40,900 300x50 Повёрнут", first);
            // In demo mode the barcode item appears as this text line at its own X and Y.
            Assert.Contains("Text 20,400 Демо", first);
            Assert.Contains("Image 30,700 /home/user/.sp/images/img1.png", first);
            Assert.Contains("Line 0,600 to 800,600 line 2", first);
            Assert.Contains("Rectangle 5,460 100x40 line 3", first);
            Assert.Contains("Ellipse 200,470 60x30 line 1", first);

            // Zip pairs the first and third labels line by line and keeps only the lines that
            // differ.
            var changed = printed[0].Zip(printed[2], (a, b) => a == b ? null : a + " -> " + b).Where(x => x != null);
            // Only the weight and the counter, changed between the prints, differ. The decimal
            // prints with its own scale, 1.250 and 0.75.
            Assert.Equal(new[] { "Text 200,40 1.250 -> Text 200,40 0.75", "Text 20,200 7 -> Text 20,200 8" }, changed);
        }

        private static LabelTemplate Single(Project project, Func<LabelItem, bool> keep)
        {
            var label = project.GetLabel("Portion");
            // Every other item is removed from the Portion label, so the print holds only the
            // chosen kind.
            label.Items.RemoveAll(x => !keep(x));
            return label;
        }

        [Fact]
        public void WithoutDemoModeTheBarcodePrintsInItsFrame()
        {
            var label = Single(TestProject.Load(), x => x is BarcodeLabelItem);
            Engine.Instance.DemoMode = false;

            // 14 × 11 × 3 = 462 dots. 10% of that, rounded down, is 46 on each side, so the frame
            // is 462 + 92 = 554 wide and starts at 20 − 46 = −26. Its top is 1200 − 400 − 80 =
            // 720, and the barcode's value comes from the variable, 12.5.
            Engine.Instance.Print(label, 1);

            // 14 sample digits, 11 modules each, enlargement 3: 462 wide, framed 10% wider each side
            Assert.Equal(new[] { "Rectangle -26,720 554x80 line 6", "Barcode 20,800 INT2OF5 12.5" }, Printed().Single());
        }

        [Fact]
        public void LongUnchangedTextBoxGoesThroughTheCachedImage()
        {
            // Only the long TextBox has a 50-dot box and no rotation; the other TextBox is turned
            // by 90.
            var label = Single(TestProject.Load(), x => x is TextBoxLabelItem && ((TextBoxLabelItem)x).BoxHeight == 50 && x.Direction == 0);
            var item = (TextBoxLabelItem)label.Items.Single();

            Engine.Instance.Print(label, 1);
            item.Data = "коротко";
            Engine.Instance.Print(label, 1);

            var printed = Printed();
            var image = printed[0].Single();
            Assert.StartsWith("Image 10,1050 /home/user/.sp/cache/", image);
            // Once the data is short, the TextBox prints as plain text.
            Assert.Equal(new[] { "TextBox 10,1050 300x50 коротко" }, printed[1]);
            // After the data changed, the cached image file named in the first print no longer
            // exists.
            Assert.False(File.Exists(image.Split(' ').Last()));
        }

        [Fact]
        public void FailingPrinterStateRaisesPrintExceptionFeedAndRepeat()
        {
            var label = TestProject.Load().GetLabel("Container");
            PrintControl.NextState = State.OUT_OF_MEDIA;
            // The next state makes Print throw a PrintException that carries that state, and that
            // label is not written.
            Assert.Equal(State.OUT_OF_MEDIA, Assert.Throws<PrintException>(() => Engine.Instance.Print(label, 1)).PrintState);

            // The state applies once, so this Print succeeds, and RepeatLast writes the same label
            // again.
            Engine.Instance.Print(label, 1);
            Engine.Instance.RepeatLast();
            Engine.Instance.FormFeed();
            PrintControl.NextState = State.PARTIAL_GO;
            // A failing state makes FormFeed throw too, and no FORMFEED is written for it.
            Assert.Throws<PrintException>(() => Engine.Instance.FormFeed());
            Engine.Instance.Print(label, 0);

            // The whole file has two labels and one form feed. The failed calls and the zero-count
            // print added nothing.
            Assert.Equal("LABEL\nText 20,40 ПАЛЛЕТ\nLABEL\nText 20,40 ПАЛЛЕТ\nFORMFEED\n", File.ReadAllText(m_output));
        }
    }
}
