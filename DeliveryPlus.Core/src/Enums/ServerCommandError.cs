namespace DeliveryPlus.Core.Enums
{
    /// <summary>
    /// The check status
    /// </summary>
    public enum ServerCommandError
    {
        /// <summary>
        /// None, Successfull
        /// </summary>
        NoError = 0,

        /// <summary>
        /// Failed
        /// </summary>
        Failed,

        /// <summary>
        /// Canceled
        /// </summary>
        Canceled,

        /// <summary>
        /// Timeout
        /// </summary>
        Timeout,

        /// <summary>
        /// Not set
        /// </summary>
        NotSet = 99,
    }
}
