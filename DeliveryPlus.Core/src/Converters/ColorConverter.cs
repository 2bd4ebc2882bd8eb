/*
 * Copies an Android graphics colour into the MvvmCross colour type for bindings, passing the red,
 * green, blue and alpha channels straight across in that order.
 */
using Android.Graphics;
using DeliveryPlus.Core.Converters;
using DeliveryPlus.Core.Enums;
using MvvmCross;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color;
using MvvmCross.UI;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class ColorConverter : MvxColorValueConverter<Color>
    {
        protected override MvxColor Convert(Color value, object parameter, System.Globalization.CultureInfo culture)
        {
            return new MvxColor(value.R, value.G, value.B, value.A);
        }
    }
}
