using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// The samples of one PID in a log, sorted by time, kept in the PID's unit and shown in
    /// TargetUnit (the customization's unit, else the user's).
    /// </summary>
    public class PIDDataStream
    {
        private PIDCustomization customization;

        internal PIDDataStream(BasePID pid, PIDCustomization customization, IEnumerable<KeyValuePair<double, double>> samples)
        {
            this.PID = pid;
            this.Values = samples.OrderBy(s => s.Key).Select(s => new PIDDataRecord { Time = s.Key, Value = this.NewValue(s.Value) }).ToList();
            this.MinValue = this.NewValue(this.Values.Count == 0 ? double.NaN : this.Values.Min(r => r.Value.OriginalValue));
            this.MaxValue = this.NewValue(this.Values.Count == 0 ? double.NaN : this.Values.Max(r => r.Value.OriginalValue));
            this.PIDCustomization = customization;
        }

        public BasePID PID { get; private set; }

        /// <summary>
        /// Sorted by Time.
        /// </summary>
        public List<PIDDataRecord> Values { get; private set; }

        public PIDDataRecord FirstRecord
        {
            get { return this.Values.FirstOrDefault(); }
        }

        public PIDDataRecord LastRecord
        {
            get { return this.Values.LastOrDefault(); }
        }

        public ConvertedValue MinValue { get; private set; }

        public ConvertedValue MaxValue { get; private set; }

        /// <summary>
        /// The mean time between samples; zero with fewer than two.
        /// </summary>
        public TimeSpan AverageResolution
        {
            get
            {
                if (this.Values.Count < 2)
                    return TimeSpan.Zero;
                return TimeSpan.FromSeconds((this.LastRecord.Time - this.FirstRecord.Time) / (this.Values.Count - 1));
            }
        }

        /// <summary>
        /// Setting it shows every value in the customization's unit.
        /// </summary>
        public PIDCustomization PIDCustomization
        {
            get { return this.customization; }
            set
            {
                this.customization = value;
                this.TargetUnit = value?.TargetUnit ?? this.PID.Unit.LocalizedUnit;
                foreach (ConvertedValue converted in this.Values.Select(r => r.Value).Concat(new[] { this.MinValue, this.MaxValue }))
                    converted.TargetUnit = this.TargetUnit;
            }
        }

        public MeasurementUnit TargetUnit { get; private set; }

        private ConvertedValue NewValue(double value)
        {
            return new ConvertedValue { OriginalUnit = this.PID.Unit, TargetUnit = this.TargetUnit, StringFormat = this.PID.StringFormat, OriginalValue = value };
        }
    }
}
