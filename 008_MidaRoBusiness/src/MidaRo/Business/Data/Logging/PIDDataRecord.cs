using MidaRo.Business.Data.Measurement;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// One sample of a logged PID: Time seconds into the log, and its value.
    /// </summary>
    public class PIDDataRecord
    {
        public double Time { get; set; }

        public ConvertedValue Value { get; set; }

        /// <summary>
        /// The record at time on the straight line through a and b, in a's units.
        /// </summary>
        public static PIDDataRecord LinearInterpolation(PIDDataRecord a, PIDDataRecord b, double time)
        {
            double span = b.Time - a.Time;
            double value = span == 0
                ? a.Value.OriginalValue
                : a.Value.OriginalValue + (b.Value.OriginalValue - a.Value.OriginalValue) * (time - a.Time) / span;
            return new PIDDataRecord
            {
                Time = time,
                Value = new ConvertedValue
                {
                    OriginalUnit = a.Value.OriginalUnit,
                    TargetUnit = a.Value.TargetUnit,
                    StringFormat = a.Value.StringFormat,
                    OriginalValue = value,
                },
            };
        }
    }
}
