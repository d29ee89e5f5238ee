/*
 * Checks the value rules of logging without a device. A PIDValueSet converts each added value to
 * the customization's unit, compares it with thresholds given in that unit, and keeps lowest and
 * highest values and a past alert until reset. A PIDDataStream sorts and converts recorded samples
 * and measures their spacing. A PID decodes raw bytes with the customization's parameters or with
 * its defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.Measurement;
using MidaRo.Tests.Business;
using Xunit;

namespace MidaRo.Tests.Logging
{
    /// <summary>
    /// The rules logging rests on: alert thresholds, lowest and highest values, a stream's units and
    /// the value between two samples.
    /// </summary>
    // Shares the data folder and the current settings with the other tests of this collection.
    [Collection("Device environment")]
    public sealed class LoggingRulesTests
    {
        /// <summary>
        /// Held once for the class; the coolant tests show temperatures in it, so thresholds and
        /// results below are in °F.
        /// </summary>
        private static readonly MeasurementUnit Fahrenheit = MeasurementUnit.GetByName("°F");

        public LoggingRulesTests()
        {
            // The user's unit set is read from the settings in the data folder.
            TestDataFolder.Use();
        }

        [Fact]
        public void AlertsFollowTheThresholdsInTheShownUnitAndMinMaxHoldUntilReset()
        {
            BasePID coolant = LoggingManager.GetPIDByID(0x05);
            // 212 °F is 100 °C, 50 °F is 10 °C.
            var customization = new PIDCustomization(coolant) { Unit = Fahrenheit, AlertWhenExceeds = true, ExceedsValue = 212, AlertWhenFallsBelow = true, FallsBelowValue = 50 };
            var set = new PIDValueSet(coolant, customization);
            var raised = new List<string>();
            set.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // AddValue takes the PID's own unit: 90 °C is 90 × 9/5 + 32 = 194 °F.
            set.AddValue(90);
            Assert.Equal(194, set.CurrentValue.Value, 9);
            // 100 °C is exactly 212 °F and does not exceed the threshold; 101 °C is 213.8 °F and
            // does.
            set.AddValue(100);
            Assert.False(set.HasAlert);
            set.AddValue(101);
            Assert.True(set.HasAlert);
            Assert.True(set.HadAlert);
            raised.Clear();
            // 95 °C ends the alert but HadAlert stays until ResetAlert; it lies between the
            // current min and max, so it announces neither.
            set.AddValue(95);
            Assert.False(set.HasAlert);
            Assert.True(set.HadAlert);
            Assert.DoesNotContain("MinValue", raised);
            Assert.DoesNotContain("MaxValue", raised);
            set.ResetAlert();
            Assert.False(set.HadAlert);
            // 5 °C is 41 °F, below 50 °F: this is a new alert and the new minimum, while the
            // maximum still holds the 101 °C sample.
            set.AddValue(5);
            Assert.True(set.HasAlert);
            Assert.Equal(41, set.MinValue.Value, 9);
            Assert.Equal(213.8, set.MaxValue.Value, 9);
            Assert.Equal("°F", set.MaxValue.TargetUnit.ToString());

            set.ResetValues();
            Assert.True(new[] { set.CurrentValue, set.MinValue, set.MaxValue }.All(v => double.IsNaN(v.Value)));
            Assert.False(set.HasAlert || set.HadAlert);

            // Without a customization nothing alerts.
            set.UpdateCustomization(null);
            set.AddValue(150);
            Assert.False(set.HasAlert);
        }

        [Fact]
        public void AStreamIsShownInItsCustomizationsUnitAndInterpolatedBetweenSamples()
        {
            BasePID speed = LoggingManager.GetPIDByID(0x0D);
            // The samples are given out of order, keyed by time in seconds, and the stream sorts
            // them.
            var samples = new Dictionary<double, double> { { 2, 50 }, { 0, 0 }, { 1, 100 } };
            var stream = new PIDDataStream(speed, new PIDCustomization(speed) { Unit = MeasurementUnit.GetByName("mph") }, samples);
            Assert.Equal(new double[] { 0, 1, 2 }, stream.Values.Select(r => r.Time));
            // 100 km/h is 100 / 1.609344 ≈ 62.14 mph, which is also the maximum.
            Assert.Equal(100 / 1.609344, stream.Values[1].Value.Value, 9);
            Assert.Equal(100 / 1.609344, stream.MaxValue.Value, 9);
            Assert.Equal(0, stream.MinValue.Value);
            // Samples one second apart average to 1 s; a single sample gives zero, as the last
            // line shows.
            Assert.Equal(TimeSpan.FromSeconds(1), stream.AverageResolution);

            // A quarter of the way from 100 to 50: 100 + 0.25 × (50 − 100) = 87.5 km/h, converted
            // afterwards.
            PIDDataRecord cursor = PIDDataRecord.LinearInterpolation(stream.Values[1], stream.Values[2], 1.25);
            Assert.Equal(1.25, cursor.Time);
            Assert.Equal(87.5, cursor.Value.OriginalValue, 9);
            Assert.Equal(87.5 / 1.609344, cursor.Value.Value, 9);

            // A new customization converts the stored values again, here back to unchanged km/h.
            stream.PIDCustomization = new PIDCustomization(speed) { Unit = MeasurementUnit.GetByName("km/h") };
            Assert.Equal(new double[] { 0, 100, 50 }, stream.Values.Select(r => r.Value.Value));
            Assert.Equal(100, stream.MaxValue.Value);

            // Temperatures convert with an offset: halfway between 0 °C and 100 °C is 122 °F.
            BasePID coolant = LoggingManager.GetPIDByID(0x05);
            var temperatures = new PIDDataStream(coolant, new PIDCustomization(coolant) { Unit = Fahrenheit }, new Dictionary<double, double> { { 0, 0 }, { 1, 100 } });
            Assert.Equal(122, PIDDataRecord.LinearInterpolation(temperatures.Values[0], temperatures.Values[1], 0.5).Value.Value, 9);
            Assert.Equal(TimeSpan.Zero, new PIDDataStream(coolant, null, new Dictionary<double, double> { { 3, 1 } }).AverageResolution);
        }

        [Fact]
        public void AValueIsDecodedWithTheCustomizationsParametersElseTheDefaultPresets()
        {
            BasePID afr = LoggingManager.GetPIDByID(0x24);
            byte[] lambda1 = { 0x80, 0x00, 0x00, 0x00 };
            // The same four-byte reply gives 14.7 with the default presets and 9.765 with a
            // customization that sets Stoichiometric; two bytes are too short to decode.
            Assert.Equal(14.7, afr.Decode(lambda1, null), 9);
            var e85 = new PIDCustomization(afr) { ParameterValues = { ["Stoichiometric"] = 9.765 } };
            Assert.Equal(9.765, afr.Decode(lambda1, e85), 9);
            Assert.Throws<FormatException>(() => afr.Decode(new byte[] { 0x80, 0x00 }, null));
        }
    }
}
