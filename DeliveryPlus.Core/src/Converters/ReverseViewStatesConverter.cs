/*
 * Turns a boolean into an Android view visibility with the sense inverted: true makes the view
 * Gone, taking no layout space, and false shows it.
 */
using Android.Views;
using DeliveryPlus.Core.Converters;
using MvvmCross.Converters;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class ReverseViewStatesConverter : MvxValueConverter<bool>
    {
        protected override object Convert(bool value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
