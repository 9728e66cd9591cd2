using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace TelreFen.Converters
{
    /// <summary>
    /// Converts a diameter and a stroke thickness into a dash array that covers three quarters of the circle.
    /// </summary>
    public class DiameterAndThicknessToDashArrayConverter : IMultiValueConverter
    {
        /// <summary>
        /// Builds the dash array from the diameter and the thickness.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values, or either one not parsable as a number in the current
            // culture, yields 0 instead of a dash array.
            if (values.Length < 2 ||
                !double.TryParse(values[0].ToString(), out double diameter) ||
                !double.TryParse(values[1].ToString(), out double thickness))
            {
                return 0;
            }

            // Example: diameter 40 and thickness 4 give a circumference of about 125.66, a dash of
            // 94.25 and a gap of 31.42.
            double circumference = Math.PI * diameter;
            double dashLength = circumference * 0.75;
            double gapLength = circumference - dashLength;

            // WPF measures dash entries in multiples of the stroke thickness, so the example
            // becomes {23.56, 7.85}. A thickness of 0 gives infinite entries.
            return new DoubleCollection(new[] { dashLength / thickness, gapLength / thickness });
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
