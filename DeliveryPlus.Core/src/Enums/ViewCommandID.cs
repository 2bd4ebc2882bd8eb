namespace DeliveryPlus.Core.Enums
{
    /// <summary>
    /// Menu commands
    /// </summary>
    public enum ViewCommandID
    {
        // No action
        NoCommand,

        // Close menu
        Cancel,

        // Menu view command stops
        ViewStops,

        // Menu view command map
        MapStops,

        // Menu view command delete
        DeleteDelivery,

        // Menu view command download delivery
        DownloadDelivery,

        // Menu view command sign stop
        SignStop,

        // Menu view command make payment
        MakePayment,

        // Menu view command begin delivery
        BeginDelivery,

        // Menu view command send/delivery
        SendDelivery
    }
}
