/*
 * Exposes App's scanner and voice switches as static properties that read and write straight
 * through, so setting them triggers App's delivery updates.
 */
namespace DeliveryPlus.Core
{
    public class AppInterface
    {
        public static bool EnableScanner
        {
            get
            {
                return App.EnableScanner;
            }
            set
            {
                App.EnableScanner = value;
            }
        }

        public static bool EnableVoice
        {
            get
            {
                return App.EnableVoice;
            }
            set
            {
                App.EnableVoice = value;
            }
        }
    }
}
