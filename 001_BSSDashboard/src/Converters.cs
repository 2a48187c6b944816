/*
 * Turns values bound in the dashboard's views into display strings. Each converter is one-way:
 * Convert builds the text, and ConvertBack throws because nothing is written back. A null or
 * unusable value gives an empty string rather than an error.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VelteDor;
using VelteTec;

namespace BSSDashboard
{
    /// <summary>
    /// A size in bytes as a display string in decimal units, e.g. 2000398934016 gives "2 TB".
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class CapacityToStringConverter : IValueConverter
    {
        /// <summary>
        /// Decimal units, each 1000 times the one before. PB is the last, so larger sizes stay in
        /// PB: 5e18 bytes gives "5000 PB".
        /// </summary>
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            double size = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            int unit = 0;
            // The loop divides by 1000 until the size is below 1000 or the units run out. For
            // 2000398934016 it divides four times to 2.000398934016, unit TB, and "0.##" drops the
            // trailing zeros, giving "2 TB".
            while (size >= 1000 && unit < Units.Length - 1)
            {
                size /= 1000;
                unit++;
            }
            // The binding's culture sets the decimal separator. The current culture is used only
            // if none is passed.
            return string.Format(culture ?? CultureInfo.CurrentCulture, "{0:0.##} {1}", size, Units[unit]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A virtual disk's operational status as its name.
    /// </summary>
    [ValueConversion(typeof(VirtualDiskCimElement.OperationalStatusEnum), typeof(string))]
    public class VirtualDiskCimElementOperationalStatusToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The enum's member name. An undefined numeric value prints as its number.
            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A virtual disk's health status as its name.
    /// </summary>
    [ValueConversion(typeof(VirtualDiskCimElement.HealthStatusEnum), typeof(string))]
    public class VirtualDiskCimElementHealthStatusToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A sensor's display name. Drive sensors (named DataDrive or BootDrive, Id = bay) are shown
    /// with the same label as the drive tables; other sensors by their name.
    /// </summary>
    [ValueConversion(typeof(SensorInfo), typeof(string))]
    public class SensorInfoNameToStringConverter : IValueConverter
    {
        /// <summary>
        /// Builds the label from the kind and the bay, e.g. isData true and bay 3 give "DataDrive
        /// 3". It is public and static so other code can build the same label.
        /// </summary>
        public static string DriveNumber(bool isData, int bay)
        {
            return (isData ? "DataDrive" : "BootDrive") + " " + bay;
        }

        public static string NameAsString(SensorInfo sensor)
        {
            // This is an exact, case-sensitive match, so "datadrive" is shown as its raw name.
            if (sensor.Name == "DataDrive" || sensor.Name == "BootDrive")
            {
                return DriveNumber(sensor.Name == "DataDrive", sensor.Id);
            }
            return sensor.Name;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a SensorInfo, including null, gives an empty string.
            SensorInfo sensor = value as SensorInfo;
            return sensor == null ? string.Empty : NameAsString(sensor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
