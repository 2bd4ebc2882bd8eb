/*
 * Carries a Bluetooth status for display: connection and status texts, a text color and a
 * connected flag. The static StatusTextColor turns an error type into the color to show, so
 * callers can fill TextColor from the kind of error.
 */
using MvvmCross.UI;

namespace DeliveryPlus.Core.Services
{
    public class BluetoothStatus
    {
        public string ConnectionText { get; set;  }
        public string StatusText { get; set; }

        public MvxColor TextColor { get; set; }

        public bool IsConnected { get; set; }

        /// <summary>
        /// Each listed error type has its own color, for example Error gives red and Initializing
        /// gives goldenrod; Green is both the starting value and the default, so any value not
        /// listed comes back green.
        /// </summary>
        public static MvxColor StatusTextColor(BluetoothErrorType errType)
        {
            MvxColor statusColor = MvxColors.Green;
            switch (errType)
            {
                case BluetoothErrorType.NoDevice:
                    statusColor = MvxColors.DarkGray;
                    break;
                case BluetoothErrorType.Error:
                    statusColor = MvxColors.Red;
                    break;
                case BluetoothErrorType.Information:
                    statusColor = MvxColors.Coral;
                    break;

                case BluetoothErrorType.Initializing:
                    statusColor = MvxColors.Goldenrod;
                    break;

                default:
                    statusColor = MvxColors.Green;
                    break;


            }
            return statusColor;
        }

    }
}
