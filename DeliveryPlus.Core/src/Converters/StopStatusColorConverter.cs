/*
 * Colours a stop by its status for bindings: red when undelivered, yellow once delivery has
 * started and green when completed.
 */
using DeliveryPlus.Core.Enums;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color;
using MvvmCross.UI;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class StopStatusColorConverter : MvxColorValueConverter<StopStatus>
    {
        protected override MvxColor Convert(StopStatus value, object parameter, System.Globalization.CultureInfo culture)
        {
            // Red is both the starting value and the default branch, so any status outside the
            // three named cases shows the same colour as undelivered.
            MvxColor retVal = MvxColors.Red;

            switch (value)
            {
                case StopStatus.Undelivered:
                    retVal = MvxColors.Red;
                    break;
                case StopStatus.DeliveryStarted:
                    retVal = MvxColors.Yellow;
                    break;
                case StopStatus.DeliveryCompleted:
                    retVal = MvxColors.Green;
                    break;
                default:
                    retVal = MvxColors.Red;
                    break;
            }

            return retVal;
        }
    }
}
