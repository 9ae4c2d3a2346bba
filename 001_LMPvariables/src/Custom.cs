namespace Constant
{
    /// <summary>
    /// Range helpers of the colour picker and slider: clamping and linear mapping from one range to another.
    /// </summary>
    public static class Custom
    {
        public static float Clamp(float min, float max, float value) => value < min ? min : value > max ? max : value;

        /// <summary>
        /// Maps value linearly so that oldMin goes to newMin and oldMax to newMax; either range may be reversed,
        /// e.g. (oldMax 1, oldMin 0, newMax 0, newMin 200) sends 0.25 to 150.
        /// </summary>
        public static float ConvertToAnotherRange(float oldMax, float oldMin, float newMax, float newMin, float value) =>
            oldMax == oldMin ? newMin : (value - oldMin) / (oldMax - oldMin) * (newMax - newMin) + newMin;

        public static int ConvertToAnotherRangeInt(float oldMax, float oldMin, float newMax, float newMin, float value) =>
            (int)System.Math.Round(ConvertToAnotherRange(oldMax, oldMin, newMax, newMin, value));

        /// <summary>
        /// Where value lies between min (0) and max (1).
        /// </summary>
        public static float ConverterToZeroOne(float max, float min, float value) => ConvertToAnotherRange(max, min, 1, 0, value);
    }
}
