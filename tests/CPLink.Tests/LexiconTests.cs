/*
 * Checks the localization resources: each parameter set has the expected names, attributes and
 * values, every key named by the parameter sets, the code or the window has a text in each
 * language, and switching language relabels a Localized object. Both tests put Lexicon back on its
 * first language when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CPLink.Localization;
using CPLink.Properties;
using CPLink.ViewModel;
using Xunit;

namespace CPLink.Tests
{
    // One class, so that these tests, which switch the one Lexicon, do not run at the same time.
    public class LexiconTests
    {
        /// <summary>
        /// Climbs five folders from the test output directory and enters src, so it depends on
        /// where the build puts the test binaries.
        /// </summary>
        private static readonly string Source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "src");

        [Fact]
        public void ParameterSetsHaveTheShapeLoadParametersReadsAndEveryKeyHasTexts()
        {
            var keys = new List<string> { "E01", "E02", "E03", "E04", "E05", "E06" };
            var sets = new[] { Resources.ParametersCV1, Resources.ParametersCV2, Resources.ParametersCV3 };
            for (int i = 0; i < sets.Length; i++)
            {
                List<XElement> parameters = XDocument.Parse(sets[i]).Root.Elements("Parameter").ToList();
                // Set i lists the first 4 + i parameters, so the first set has P01..P04 and the
                // third P01..P06.
                Assert.Equal(new[] { "P01", "P02", "P03", "P04", "P05", "P06" }.Take(4 + i), parameters.Select(p => p.Attribute("Name").Value));
                foreach (XElement parameter in parameters)
                {
                    Assert.True(CP201MCommunication.Helper.IsParameter(Helper.ToEnum(parameter.Attribute("Name").Value)));
                    Assert.NotEmpty(parameter.Attribute("Function").Value.Split(' '));
                    Assert.NotEmpty(parameter.Attribute("Pump").Value.Split(' '));
                    Assert.True(parameter.Elements("Value").Count() >= 2);
                    keys.Add(parameter.Attribute("Name").Value);
                    keys.AddRange(parameter.Elements("Value").Select(v => v.Attribute("LocalizationID").Value));
                }
            }
            // The keys the code names: in GetLocalizedValue and Status calls, and in the window's bindings.
            foreach (string file in Directory.GetFiles(Source, "*.cs", SearchOption.AllDirectories))
            {
                // Collects word literals passed to GetLocalizedValue, Status, PumpRPM or base,
                // e.g. Status("Pump_RPM") adds Pump_RPM.
                keys.AddRange(Regex.Matches(File.ReadAllText(file), "(?:GetLocalizedValue|Status|PumpRPM|base)\\(\"(\\w+)\"\\)").Cast<Match>().Select(m => m.Groups[1].Value));
            }
            // Bracketed words in MainWindow.xaml, as in an indexer binding, count as keys too.
            keys.AddRange(Regex.Matches(File.ReadAllText(Path.Combine(Source, "MainWindow.xaml")), "\\[(\\w+)\\]").Cast<Match>().Select(m => m.Groups[1].Value));
            // Guards the scan itself: if either pattern stopped matching, these known keys would
            // be missing.
            Assert.Contains("MessageBox_OpenFile_Error", keys);
            Assert.Contains("Label_Disconnected", keys);

            Lexicon lexicon = Lexicon.Instance;
            try
            {
                foreach (LanguageInfo language in lexicon.AvailableLanguages)
                {
                    lexicon.CurrentLanguage = language;
                    // GetLocalizedValue returns the key itself when it has no text, so any key
                    // equal to its lookup lacks a text in this language.
                    Assert.Equal(new string[0], keys.Where(k => lexicon.GetLocalizedValue(k) == k));
                }
            }
            finally
            {
                // Restores the first language, which Lexicon starts with.
                lexicon.CurrentLanguage = lexicon.AvailableLanguages[0];
            }
        }

        [Fact]
        public void SwitchingTheLanguageRelabelsWhatIsShown()
        {
            Lexicon lexicon = Lexicon.Instance;
            // Languages come in resource order, English first.
            Assert.Equal(new[] { "en", "cs" }, lexicon.AvailableLanguages.Select(l => l.Code));
            var status = new Status("Pump_RPM");
            var changed = new List<string>();
            status.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            string english = status.Text;
            lexicon.CurrentLanguage = lexicon.AvailableLanguages[1];
            try
            {
                // Setting CurrentLanguage raises LanguageChanged, which each Localized turns into
                // one Text change.
                Assert.Equal(new[] { "Text" }, changed);
                Assert.NotEqual(english, status.Text);
                Assert.Equal("No_Such_Key", lexicon.GetLocalizedValue("No_Such_Key"));
            }
            finally
            {
                lexicon.CurrentLanguage = lexicon.AvailableLanguages[0];
            }
        }
    }
}
