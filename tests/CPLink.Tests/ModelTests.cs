/*
 * Unit tests pin down how the models behave. A Parameter accepts a device value through Select at
 * first, ignores it after a user edit until AllowLoad is set, and flags NeedSave for edits. A
 * value saved with GetData, sent through XmlSerializer and read back with LoadData comes back as
 * an edit. ErrorManager raises only the codes of its version, and Helper.TryParseDefault must not
 * depend on the thread culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CP201MCommunication;
using CPLink.ErrorModel;
using CPLink.ParameterModel;
using Xunit;

namespace CPLink.Tests
{
    public class ModelTests
    {
        // Built the way MainViewModel.LoadParameters builds it, with a deferred Select of options.
        private static Parameter NewParameter()
        {
            return new Parameter("P01", new[] { "6", "8", "10" }.Select(v => new Option(v, "Option_" + v + "K")), new[] { "F1", "F3" }, new[] { "N1" });
        }

        [Fact]
        public void ParameterTakesTheDeviceValueOnlyWhileAllowedAndKeepsEdits()
        {
            Parameter parameter = NewParameter();
            Assert.True(parameter.HasFunction("F3") && !parameter.HasFunction("F2") && parameter.HasPump("N1") && !parameter.HasPump("PP1"));
            parameter.Select("8");
            // Same rather than Equal: the options come from a deferred Select, so identity holds
            // only if Parameter enumerates them once and keeps those instances.
            Assert.Same(parameter.Options[1], parameter.SelectedOption);
            Assert.False(parameter.NeedSave);

            parameter.SelectedOption = parameter.Options[0];
            parameter.Select("10");
            Assert.Equal("6", parameter.SelectedOption.Value);
            Assert.True(parameter.NeedSave);

            parameter.AllowLoad = true;
            // "7" is not among the options, so the selection stays on "6" without an error.
            parameter.Select("7");
            Assert.Equal("6", parameter.SelectedOption.Value);
            parameter.Select("10");
            Assert.Equal("10", parameter.SelectedOption.Value);
            // An accepted device value clears the pending edit.
            Assert.False(parameter.NeedSave);
        }

        [Fact]
        public void SettingsFileRoundTripsAsAnEdit()
        {
            Parameter saved = NewParameter();
            saved.Select("10");
            var serializer = new XmlSerializer(typeof(List<ParameterData>), new XmlRootAttribute("Settings"));
            var stream = new MemoryStream();
            serializer.Serialize(stream, new List<ParameterData> { saved.GetData() });
            // Rewind, or Deserialize would start reading at the end of the written data.
            stream.Position = 0;

            Parameter loaded = NewParameter();
            foreach (ParameterData data in (List<ParameterData>)serializer.Deserialize(stream))
            {
                loaded.LoadData(data);
            }
            Assert.Equal("10", loaded.SelectedOption.Value);
            Assert.True(loaded.NeedSave);
            // Unlike Select, LoadData rejects an unknown value with an exception instead of
            // ignoring it.
            Assert.Throws<InvalidOperationException>(() => loaded.LoadData(new ParameterData { ParameterName = "P01", OptionValue = "7" }));
        }

        [Theory]
        [InlineData("2", new[] { "E04 True", "E04 False" })]
        [InlineData("3", new[] { "E04 True", "E05 True", "E04 False" })]
        public void ErrorManagerRaisesTheErrorsOfItsVersion(string version, string[] expected)
        {
            var manager = new ErrorManager(version);
            var changes = new List<ErrorModel.ErrorEventArgs>();
            manager.ErrorChanged += (s, e) => changes.Add(e);
            manager.Set(CommandEnum.E04);
            manager.Set(CommandEnum.E05);
            manager.Reset(CommandEnum.E04);
            manager.Set(CommandEnum.P01);
            // Version "2" never reports E05, and P01 is not an error, so it never raises.
            Assert.Equal(expected, changes.Select(c => c.Error.Code + " " + c.IsSet));
            // Setting and resetting report the same Error instance.
            Assert.Same(changes[0].Error, changes.Last().Error);
        }

        [Fact]
        public void TryParseDefaultReadsInvariantNumbersElseTheDefault()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Czech formatting uses a comma as decimal separator, so "12.5" parses to 12.5 only if
            // the helper reads invariant numbers.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
            try
            {
                Assert.Equal(12.5, Helper.TryParseDefault("12.5", 50d));
                Assert.Equal(50d, Helper.TryParseDefault("x", 50d));
            }
            finally
            {
                // Restore the culture so later tests on this thread are unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
