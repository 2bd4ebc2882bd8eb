namespace DeliveryPlus.Core.Enums
{
    /// <summary>
    /// Stop delivery status
    /// </summary>
    public enum StopStatus
    {
        // Undelivered
        Undelivered = 0,

        // Delivery started
        DeliveryStarted,

        // Delivery completed
        DeliveryCompleted,
    }
}
