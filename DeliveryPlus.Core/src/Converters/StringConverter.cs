/*
 * Turns a delivery status into readable English text for bound views, the long form of the
 * one-letter codes from ShortStringConverter. It returns the text as an object through the
 * MvvmCross value converter base class.
 */
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Services;
using MvvmCross;
using MvvmCross.Converters;
using System;

namespace DeliveryPlus.Core.Converters
{
    public class StringConverter : MvxValueConverter<DeliveryStatus>
    {
        /// <summary>
        /// The culture argument is never read, so every locale gets the same fixed text; for
        /// example, InProcess becomes "In Process" and DeliveryComplete becomes "Complete".
        /// </summary>
        protected override object Convert(DeliveryStatus value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retVal = string.Empty;
            // Maps each status to display text; any status not listed here gives an empty string.
            switch (value)
            {
                case DeliveryPlus.Core.Enums.DeliveryStatus.DeliveryComplete:
                    retVal = "Complete";
                    break;
                case DeliveryPlus.Core.Enums.DeliveryStatus.Downloaded:
                    retVal = "Downloaded";
                    break;
                case DeliveryPlus.Core.Enums.DeliveryStatus.InProcess:
                    retVal = "In Process";
                    break;
                // Unlike ShortStringConverter, which shows nothing for Placeholder, this converter
                // gives it visible text, so the status is not lost in views that use the long
                // form.
                case DeliveryPlus.Core.Enums.DeliveryStatus.Placeholder:
                    // Placeholder is shown to the user as "Not Downloaded".
                    retVal = "Not Downloaded";
                    break;
                case DeliveryPlus.Core.Enums.DeliveryStatus.PartialSent:
                    retVal = "Partially Sent";
                    break;
                case DeliveryPlus.Core.Enums.DeliveryStatus.Sent:
                    retVal = "Sent";
                    break;
            }
            return retVal;
        }
    }
}
