/*
 * Checks the shared Settings object and PropertyBinding. Settings keeps one instance in a private
 * static field and saves each change to the settings file. ReadAgain clears that field so the next
 * Instance reads the file anew, which shows what was really saved. PropertyBinding copies a source
 * property to a target when the source announces that property or when Refresh is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using JalteTo.ScaleLib.Scale;
using SimplePackingPrinter;
using SimplePackingPrinter.Model;
using Xunit;

namespace Tests.Program
{
    public class SettingsAndBindingTests
    {
        private const string SettingsFile = "/home/user/.sp_settings.xml";

        /// <summary>The shared Settings made anew reads the file again, as the next start of the program does.</summary>
        public static Settings ReadAgain()
        {
            // GetField finds the field by its name string. If mS_Settings is renamed, it returns
            // null and this line throws NullReferenceException.
            typeof(Settings).GetField("mS_Settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            return Settings.Instance;
        }

        [Fact]
        public void EachSettingIsSavedReadBackAndAnnounced()
        {
            var settings = Settings.Instance;
            var changed = new List<string>();
            PropertyChangedEventHandler handler = (s, e) => changed.Add(e.PropertyName);
            settings.PropertyChanged += handler;
            try
            {
                settings.ScaleId = "3eb21e53-6a9b-4475-962e-be7a61271824";
                settings.PrintByStable = false;
                settings.PrintOnScanner = true;
                settings.MinStableWeight = 0.25m;
                settings.WeightProcessor = Settings.WeightProcessors.ZeroRequeired;

                // Each setter must announce exactly once, under its own name, in the order the
                // values were set.
                Assert.Equal(new[] { "ScaleId", "PrintByStable", "PrintOnScanner", "MinStableWeight", "WeightProcessor" }, changed);
                // The decimal is written with a point, and is already in the file before any
                // reread, so saving happens inside the setter.
                Assert.Equal("0.25", XDocument.Load(SettingsFile).Root.Element("MinStableWeight").Value);
                var again = ReadAgain();
                Assert.Equal("3eb21e53-6a9b-4475-962e-be7a61271824", again.ScaleId);
                Assert.False(again.PrintByStable);
                Assert.True(again.PrintOnScanner);
                Assert.Equal(0.25m, again.MinStableWeight);
                Assert.Equal(Settings.WeightProcessors.ZeroRequeired, again.WeightProcessor);
            }
            finally
            {
                // Restores the values the other tests start from, after removing the handler so
                // the shared instance no longer refers to this test's list.
                settings.PropertyChanged -= handler;
                settings.ScaleId = "";
                settings.PrintByStable = true;
                settings.PrintOnScanner = false;
                settings.MinStableWeight = 0.5m;
                settings.WeightProcessor = Settings.WeightProcessors.Bizerba;
            }
        }

        [Fact]
        public void BadTextFallsBack()
        {
            var saved = File.ReadAllText(SettingsFile);
            // Every value is text the reader cannot take: words or digits in place of True or
            // False, a comma decimal and a processor name that is not a member.
            File.WriteAllText(SettingsFile, "<Settings><PrintByStable>yes</PrintByStable><PrintOnScanner>1</PrintOnScanner>" +
                "<MinStableWeight>0,7</MinStableWeight><WeightProcessor>bizerba2</WeightProcessor></Settings>");
            try
            {
                var settings = ReadAgain();
                // Each bad value falls back to its default, and ScaleId, absent from the file,
                // reads as null.
                Assert.False(settings.PrintByStable);
                Assert.False(settings.PrintOnScanner);
                Assert.Equal(0.0m, settings.MinStableWeight);
                Assert.Equal(Settings.WeightProcessors.Bizerba, settings.WeightProcessor);
                Assert.Null(settings.ScaleId);
            }
            finally
            {
                File.WriteAllText(SettingsFile, saved);
            }
        }

        /// <summary>
        /// Plain target with a string and an int property, for copying and for type checks.
        /// </summary>
        private class Target
        {
            public string ScaleId { get; set; }
            public int Number { get; set; }
        }

        [Fact]
        public void BindingCopiesOnChangeAndOnRefreshAndRefusesWrongNamesAndTypes()
        {
            var settings = ReadAgain();
            var target = new Target();
            var receiver = new ScaleWeightReceiver();

            var binding = PropertyBinding.Bind(settings, "ScaleId", target, "ScaleId");
            // Bind alone copies nothing. Refresh copies the current value, and a later change is
            // copied at once.
            Assert.Null(target.ScaleId);
            binding.Refresh();
            Assert.Equal(settings.ScaleId, target.ScaleId);
            settings.ScaleId = "abc";
            Assert.Equal("abc", target.ScaleId);
            settings.PrintOnScanner = settings.PrintOnScanner; // another property: no copy
            target.ScaleId = "kept";
            // Both toggles announce PrintOnScanner, yet the text set directly on the target must
            // survive them.
            settings.PrintOnScanner = !settings.PrintOnScanner;
            settings.PrintOnScanner = !settings.PrintOnScanner;
            Assert.Equal("kept", target.ScaleId);

            // A name missing on either side throws MissingMemberException, and binding a string
            // source to an int target throws ArgumentException.
            Assert.Throws<MissingMemberException>(() => PropertyBinding.Bind(settings, "Scale", target, "ScaleId"));
            Assert.Throws<MissingMemberException>(() => PropertyBinding.Bind(settings, "ScaleId", receiver, "Scale"));
            Assert.Throws<ArgumentException>(() => PropertyBinding.Bind(settings, "ScaleId", target, "Number"));

            // a number converter turns the numeric source into the text target
            var converted = PropertyBinding.Bind(settings, "MinStableWeight", target, "ScaleId", new DecimalConverter());
            settings.MinStableWeight = 1.5m;
            Assert.Equal("1.5", target.ScaleId);
            // StringConverter cannot turn the string into an int, so the mismatch is still
            // refused.
            Assert.Throws<ArgumentException>(() => PropertyBinding.Bind(settings, "ScaleId", target, "Number", new StringConverter()));
            settings.ScaleId = "";
        }
    }
}
