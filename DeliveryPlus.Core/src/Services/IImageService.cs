/*
 * Maps a DeliveryStatus to an image, by resource path or numeric resource ID.
 */
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Core.Services
{
    public interface IImageService
    {
        string GetResourcePath(DeliveryStatus value);
        int GetResourceID(DeliveryStatus value);
    }
}
