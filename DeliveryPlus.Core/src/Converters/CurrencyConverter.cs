/*
 * Formats a double as currency text with the "C" format, which takes its symbol and separators
 * from the current thread culture.
 */
using DeliveryPlus.Core.Converters;
using MvvmCross.Converters;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class CurrencyConverter : MvxValueConverter<double>
    {
        protected override object Convert(double value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString("C");
        }
    }
}
