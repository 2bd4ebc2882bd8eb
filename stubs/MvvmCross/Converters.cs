// Stand-in for MvvmCross 6.x value converters, MvxColor and the Color plugin's converter base.
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Converters
{
    /// <summary>
    /// This interface has only Convert. MvvmCross's IMvxValueConverter also declares ConvertBack.
    /// </summary>
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert((TFrom)value, targetType, parameter, culture);

        protected virtual object Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert((TFrom)value, targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}

namespace MvvmCross.Plugin.Color
{
    public abstract class MvxColorValueConverter<T> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert((T)value, parameter, culture);

        protected abstract MvxColor Convert(T value, object parameter, CultureInfo culture);
    }
}

namespace MvvmCross.UI
{
    public class MvxColor
    {
        public MvxColor(int red, int green, int blue, int alpha = 255)
        {
            R = red; G = green; B = blue; A = alpha;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
        public int A { get; }

        public override string ToString() => "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
    }

    public static class MvxColors
    {
        public static readonly MvxColor Red = new MvxColor(255, 0, 0);
        public static readonly MvxColor Green = new MvxColor(0, 128, 0);
        public static readonly MvxColor Yellow = new MvxColor(255, 255, 0);
        public static readonly MvxColor Orange = new MvxColor(255, 165, 0);
        public static readonly MvxColor Goldenrod = new MvxColor(218, 165, 32);
        public static readonly MvxColor DarkGray = new MvxColor(169, 169, 169);
        public static readonly MvxColor Coral = new MvxColor(255, 127, 80);
        public static readonly MvxColor White = new MvxColor(255, 255, 255);
    }
}
