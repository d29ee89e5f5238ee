using System;

namespace MidaRo.Infrastructure
{
    /// <summary>
    /// Small numeric helpers of the tune editor's axis editing.
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// The y on the straight line through (x0, y0) and (x1, y1) at x; y0 when x0 equals x1.
        /// </summary>
        public static float LinearInterpolate(float x, float x0, float x1, float y0, float y1)
        {
            return x1 == x0 ? y0 : y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }

        /// <summary>
        /// True when each value is greater than the one before it.
        /// </summary>
        public static bool IsIncreasing(this float[] values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            for (int i = 1; i < values.Length; i++)
            {
                if (!(values[i] > values[i - 1]))
                    return false;
            }
            return true;
        }
    }
}
