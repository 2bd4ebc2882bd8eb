/*
 * Formats a byte count as a size in Bytes, KB, MB or GB, rounded to two decimals.
 */
using MvvmCross.Converters;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class FileSizeConverter : MvxValueConverter<long>
    {
        private static readonly string[] LabelNames = new string[] { "Bytes", "KB", "MB", "GB" };

        protected override object Convert(long value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retVal = string.Empty;
            long i = 1;
            for (int counter = 0; counter < 4 && string.IsNullOrEmpty(retVal); counter++)
            {
                // A unit is kept until the value reaches 1.1 times that unit's next step, and GB
                // takes anything larger: 1100 stays "1100 Bytes" (under 1126.4), while 2048 gives
                // "2 KB".
                if (value < (i * 1024) * 1.1 || counter == 3)
                {
                    retVal = Math.Round((double)value / i, 2).ToString() + " " + LabelNames[counter];
                    break;
                }
                i *= 1024;
            }
            return retVal;
        }
    }
}
