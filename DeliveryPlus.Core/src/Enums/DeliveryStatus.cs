/*
 * Every status except Placeholder occupies its own bit, so values can be OR-combined and tested
 * bitwise.
 */
namespace DeliveryPlus.Core.Enums
{
    /// <summary>
    /// Valid delivery status.
    /// </summary>
    public enum DeliveryStatus
    {
        Placeholder = 0,
        Downloaded = (1 << 0),
        InProcess = (1 << 1),
        DeliveryComplete = (1 << 2),
        PartialSent = (1 << 3),
        Sent = (1 << 4)
    }
}
