/*
 * Formats a DateTime with the "T" standard format, the current culture's long time pattern.
 */
using DeliveryPlus.Core.Converters;
using MvvmCross.Converters;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class ShortTimeConverter : MvxValueConverter<DateTime>
    {
        protected override object Convert(DateTime value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString("T");
        }
    }
}
