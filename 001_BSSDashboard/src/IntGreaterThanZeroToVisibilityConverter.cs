using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

/// <summary>
/// This converter converts an int to System.Windows.Visibility.Visible if the int is greater than zero
/// </summary>
namespace BSSDashboard
{
    /// <summary>
    /// One-way converter from an int count to Visibility.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    class IntGreaterThanZeroToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Unboxing cast: value must be a boxed int, and null or any other type throws. Zero
            // and negative values give Collapsed.
            int i = (int)value;
            if (i > 0)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way; 0 is returned whatever the input.
            return 0;
        }
    }
}
