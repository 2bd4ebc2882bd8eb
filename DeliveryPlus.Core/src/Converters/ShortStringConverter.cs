/*
 * Turns a delivery status into a one-letter code for compact display in bound views. It returns
 * the code as an object through the MvvmCross value converter base class, which keeps the status
 * as its only input type.
 */
using MvvmCross.Converters;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class ShortStringConverter : MvxValueConverter<DeliveryPlus.Core.Enums.DeliveryStatus>
    {
        /// <summary>
        /// Looks the status up in a switch with no default branch, so the result is always a
        /// string; for example, DeliveryComplete gives "X" and PartialSent gives "P".
        /// </summary>
        protected override object Convert(DeliveryPlus.Core.Enums.DeliveryStatus value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retVal = string.Empty;
            // One-letter codes match those in Stop.DeliveryStatusStr; any status not listed gives
            // an empty string.
            switch (value)
            {
                case DeliveryPlus.Core.Enums.DeliveryStatus.DeliveryComplete:
                    retVal = "X";
                    break;
                case DeliveryPlus.Core.Enums.DeliveryStatus.Downloaded:
                    retVal = "U";
                    break;
                case DeliveryPlus.Core.Enums.DeliveryStatus.InProcess:
                    retVal = "I";
                    break;
                // Placeholder and any unlisted status both yield "", so the text alone cannot tell
                // them apart.
                case DeliveryPlus.Core.Enums.DeliveryStatus.Placeholder:
                    // Placeholder deliberately shows nothing.
                    retVal = "";
                    break;
                case DeliveryPlus.Core.Enums.DeliveryStatus.PartialSent:
                    retVal = "P";
                    break;
                case DeliveryPlus.Core.Enums.DeliveryStatus.Sent:
                    retVal = "S";
                    break;
            }
            return retVal;
        }
    }
}
