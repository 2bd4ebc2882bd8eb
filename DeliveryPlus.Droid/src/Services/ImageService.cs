using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Services;

namespace DeliveryPlus.Droid.Services
{
    internal class ImageService : IImageService
    {
        /// <summary>
        /// Only Placeholder has its own icon, and every other status gets the blank placeholder.
        /// Keep this in step with GetResourcePath.
        /// </summary>
        public int GetResourceID(DeliveryStatus value)
        {
            int resId;

            switch (value)
            {
                case DeliveryStatus.Placeholder:
                    resId = Resource.Drawable.download;
                    break;

                default:
                    resId = Resource.Drawable.blank32;
                    break;
            }

            return resId;
       }

        /// <summary>
        /// Returns the drawable names that match the IDs from GetResourceID.
        /// </summary>
        public string GetResourcePath(DeliveryStatus value)
        {
            string path;

            switch (value)
            {
                case DeliveryStatus.Placeholder:
                    path = "download";
                    break;

                default:
                    path = "blank32";
                    break;
            }

            return path;
        }
    }
}
