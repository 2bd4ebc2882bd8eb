/*
 * Maps a delivery status to an image resource path for bindings by asking the image service
 * registered in the MvvmCross IoC container.
 */
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Services;
using MvvmCross;
using MvvmCross.Converters;
using System;
using System.Text;

namespace DeliveryPlus.Core.Converters
{
    public class DeliveryStatusToResourcePathConverter : MvxValueConverter<DeliveryStatus, string>
    {
        protected override string Convert(DeliveryStatus value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IImageService imageService = null;
            // Resolution errors are swallowed, so a missing registration leaves the service null
            // instead of throwing while binding.
            try
            {
                imageService = Mvx.IoCProvider.Resolve<IImageService>();
            }
            catch { }

            // Without a resolved service, the base class conversion is used instead.
            return imageService != null ? imageService.GetResourcePath(value) : base.Convert(value, targetType, parameter, culture);
        }
    }
}
