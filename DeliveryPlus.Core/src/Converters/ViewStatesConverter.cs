/*
 * Turns a boolean into an Android view visibility: true shows the view, and false makes it Gone,
 * so it takes no layout space.
 */
using Android.Views;
using DeliveryPlus.Core.Converters;
using MvvmCross.Converters;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class ViewStatesConverter : MvxValueConverter<bool>
    {
        protected override object Convert(bool value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
