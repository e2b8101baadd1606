/*
 * Conversion factors between points, twips, inches, WPF points, EMUs, pixels, time ticks and
 * binary byte sizes, each written as how many of one unit fit in another.
 */
namespace RENVATRA
{
    public static class Units
    {
        public const int TwipsPerPoint = 20;
        public const int TwipsPerInch = 1440;
        public const int PointsPerInch = 72;
        public const double CentimetersPerInch = 2.54;
        public const double MillimetersPerInch = 25.4;
        public const int EmusPerInch = 914400;
        public const int EmusPerPoint = 12700;
        public const int EmusPerPixel = 9525;
        /// <summary>
        /// Derived as TwipsPerInch / WpfPointsPerInch: 1440 / 96 = 15.
        /// </summary>
        public const int TwipsPerWpfPoint = 15;
        public const int WpfPointsPerInch = 96;
        public const double PointsPerWpfPoint = 0.75;
        /// <summary>
        /// A four-place rounding of 1 / PointsPerWpfPoint; 0.75 × 1.3333 = 0.999975, not exactly 1.
        /// </summary>
        public const double WpfPointsPerPoint = 1.3333;
        public const long TicksPerSecond = 10000000L;
        public const long TicksPerMinute = 600000000L;
        public const long TicksPerDay = 864000000000L;
        public const int KilobyteSize = 1024;
        public const int MegabyteSize = 1048576;
        public const int GigabyteSize = 1073741824;
    }
}
