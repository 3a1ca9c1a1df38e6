namespace ZaldeNix
{
    public static class ObnenexSettingsUtils
    {
        /// <summary>
        /// Maps value linearly from the range min..max onto scaledMin..scaledMax.
        /// </summary>
        public static double Scale(double value, double min, double max, double scaledMin, double scaledMax)
        {
            var valueScale = (value - min) / (max - min);
            return (valueScale * (scaledMax - scaledMin)) + scaledMin;
        }
    }
}
