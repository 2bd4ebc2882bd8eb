namespace DeliveryPlus.Core.Enums
{
    /// <summary>
    /// The download status
    /// </summary>
    public enum ServerCommandStatus
    {
        /// <summary>
        /// The download was successfull
        /// </summary>
        Successfull = 0,

        /// <summary>
        /// The download ended with warning
        /// </summary>
        CompleteWithWarning,

        /// <summary>
        /// The download was failed
        /// </summary>
        Failed,

        /// <summary>
        /// The download was cancelled
        /// </summary>
        Canceled,

        /// <summary>
        /// The download is ongoing
        /// </summary>
        OnGoing,

        /// <summary>
        /// The download initialize
        /// </summary>
        Initializing,

        /// <summary>
        /// The download not set
        /// </summary>
        NotSet,
    }
}
