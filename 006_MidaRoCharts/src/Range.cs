using System;
using System.Linq;

namespace MidaRo.Charts
{
	/// <summary>
	/// Encapsulates a range between two doubles with helper functions.
	/// </summary>
	public struct Range : IEquatable<Range>
	{
		#region Fields
		public double Min;
        public double Max;
        #endregion
        #region Construction
        /// <summary>
        /// Initializes a new instance of the Range class with specified minimum and maximum.
        /// </summary>
        public Range(double min, double max)
        {
            Min = min;
            Max = max;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the length of the range.
        /// </summary>
        public double Length => Max - Min;

        /// <summary>
        /// Gets the midpoint of the range.
        /// </summary>
        public double MidPoint => (Min + Max) / 2;
        #endregion

        #region Public Methods
        /// <summary>
        /// Scales the range with a specified factor relative to the specified position.
        /// </summary>
        public Range Scale(double position, double factor) => new Range(position - (position - Min) * factor,
                position + (Max - position) * factor);

		/// <summary>
		/// Restricts a range to a maximum valid range, shrinking if neccessary.
		/// </summary>
		public Range Coerce(Range bounds) => new Range(Math.Max(Min, bounds.Min), Math.Min(Max, bounds.Max));

		/// <summary>
		/// Restrict the range to the bounds, shifting it if neccessary to maintain size.
		/// </summary>
		public Range KeepWithinRange(Range bounds)
		{
			// Only one side is corrected; if the range is longer than the bounds, the shifted
			// result still exceeds the other bound.
			if (Min < bounds.Min)
			{
				return Shift(bounds.Min - Min);
			}
			else if (Max > bounds.Max)
			{
				return Shift(bounds.Max - Max);
			}

			return new Range(Min, Max);
		}

		/// <summary>
		/// Shifts the range by the specified offset without changing its length.
		/// </summary>
		public Range Shift(double offset) => new Range(Min + offset, Max + offset);

        /// <summary>
        /// Returns a mirrored version of this range where the minimum is the maximum of the old value and the maximum
        /// is equal to the old minimum.
        /// </summary>
        public Range Mirror() => new Range(Max, Min);

        /// <summary>
        /// Tests whether the given object and this object are equal.
        /// </summary>
        public override bool Equals(object obj)
		{
			if (obj is Range tmp)
			{
				return Equals(tmp);
			}

			// This branch is reached only when obj is not a Range, so the result is false.
			return base.Equals(obj);
		}

		/// <summary>
		/// Tests whether the given range and this range are equal.
		/// </summary>
		public bool Equals(Range other) => other.Min == Min && other.Max == Max;

		/// <summary>
		/// Returns a hash code that is equal for two objects that are equal too.
		/// </summary>
		public override int GetHashCode() => Min.GetHashCode() + Max.GetHashCode();

		/// <summary>
		/// Equality operator for ranges.
		/// </summary>
		public static bool operator ==(Range x, Range y) => Equals(x, y);

		/// <summary>
		/// Inequality operator for ranges.
		/// </summary>
		public static bool operator !=(Range x, Range y) => !Equals(x, y);
        #endregion
    }
}
