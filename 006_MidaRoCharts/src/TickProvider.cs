using System;
using System.Collections;
using System.Collections.Generic;

namespace MidaRo.Charts
{
	/// <summary>
	/// Provides a set of ticks on a range. The user can decide how many ticks he/she wants to see.
	/// </summary>
	public class TickProvider
    {
		#region Public Methods
		/// <summary>
		/// Returns a list of ticks that fall within the specified range. The amount is not precisely necessarily
		/// what the user has specified, as the numbers are "clipped" to more readable values.
		/// </summary>
		public static IEnumerable<Tick> GetTicks(Range range, int tickCount)
        {
            // Determine order of magnitude
            double min = range.Min;
            double max = range.Max;
            // For a length of 250 the order is round(2.398) = 2; a zero length gives negative
            // infinity, which the step guards below have to cope with.
            int orderOfMagnitude = (int)Math.Round(Math.Log10(range.Length));

            // Start with clear round numbers for the range limits.
            // If values are too close to each other, zoom out
            double roundedMin = RoundAt(min, orderOfMagnitude);
            double roundedMax = RoundAt(max, orderOfMagnitude);

            // When both ends round to the same value, the span between them is zero, so the
            // rounding is made one order finer.
            if (roundedMin == roundedMax)
            {
                orderOfMagnitude--;
                roundedMin = RoundAt(min, orderOfMagnitude);
                roundedMax = RoundAt(max, orderOfMagnitude);
            }

            // Determine how many points fit within the range: count * stepSize = length
            double stepSize = (roundedMax - roundedMin) / tickCount;

            // So we have to find a point where the tickValue is rounded nicely
            // For example 0.5 or -400. It's not always that easy, because closed numbers
            // can be too "wide" for your specifications. Decrement orderOfMagnitude until you can
            // find a nice step.
            double newStepSize = RoundAt(stepSize, orderOfMagnitude);
            if (newStepSize == 0.0)
            {
                // Step too small at current ordering. Decrease and retest. If it still doesn't work
                // at one order lower, use the original value
                orderOfMagnitude--;
                newStepSize = RoundAt(stepSize, orderOfMagnitude);
                if (newStepSize == 0.0)
                {
                    newStepSize = stepSize;
                }
            }

            // When log10 gets far below zero, we get a step of -infinity. We NEED to cap this at 0.
            if (newStepSize < 0.0)
            {
                newStepSize = 0.0;
            }

            stepSize = newStepSize;
            return GetTicks(min, max, stepSize);
        }

        /// <summary>
        /// Returns a list of ticks starting at the min, ending at max with a stepsize.
        /// </summary>
        private static IEnumerable<Tick> GetTicks(double min, double max, double stepSize)
        {
            // Would return infinite loop on these conditions
            List<Tick> result = new List<Tick>();
            if (stepSize == 0.0)
            {
                return result;
            }

            double position = stepSize * Math.Floor(min / stepSize);
            // If the step is tiny next to the position, adding it has no effect and the loop would
            // never end.
            if (position == position + stepSize)
            {
                return result;
            }

            // The bound is extended by a little more than one step, so a final tick beyond max is
            // emitted and the grid still reaches the edge.
            for (; position <= (max + (stepSize * 1.05)); position += stepSize)
            {
                result.Add(new Tick { Position = position });
            }

            return result;
        }

        /// <summary>
        /// Rounds a value to a specific order of magnitude. For example, with order = -2, rounding to two decimals.
        /// </summary>
        private static double RoundAt(double value, int order)
        {
            if (order <= 0)
            {
                // Math.Round() only accepts up to 15 decimals
                order = Clamp(-order, 0, 15);
                return Math.Round(value, order);
            }
            else
            {
                // Determine order of magnitude
                double magnitude = Math.Pow(10, order - 1);
                return magnitude * Math.Round(value / magnitude);
            }
        }

        /// <summary>
        /// Restricts a value to the specified minimum and maximum.
        /// </summary>
        private static int Clamp(int value, int min, int max) => Math.Max(Math.Min(value, max), min);

        #endregion
    }
}
