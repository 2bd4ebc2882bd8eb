namespace DeliveryPlus.Core.DBServices.Models
{
    using DeliveryPlus.Core;
    using SQLite;

    /// <summary>
    /// Tums Messages
    /// </summary>
    [Table("Message")]
    public class Message : IDBModel
    {
        #region IDBModel Members

        /// <summary>
        /// The unique (locally) primary DB key for the database entry. This is a sequentialy set by the database entry insertion.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// An alternate (usually) programmatically defined key
        /// </summary>
        [Indexed]
        public string AlternateKey { get; set; }

        /// <summary>
        /// Message Type
        /// </summary>
        public string MessageType { get; set; }

        /// <summary>
        /// Message sequence
        /// </summary>
        public int MessageSequence { get; set; }

        /// <summary>
        /// Message Text
        /// </summary>
        public string MessageText { get; set; }

        /// <summary>
        /// Generate a new message instance.
        /// </summary>
        public Message()
        {
        }

        /// <summary>
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            // Nothing calls this automatically; it must be called after MessageType and
            // MessageSequence are set, or the key stays stale.
            AlternateKey = ToAlternateKey(MessageType, MessageSequence);
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        /// <param name="type">Message Type</param>
        /// <param name="sequence">Sequence</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(string type, int sequence)
        {
            // Negative sequences become 0, and the value is padded to 8 digits so keys sort in
            // number order; example: 42 gives "00000042".
            return string.Concat(type, "|", System.Math.Max(sequence, 0).ToString("D8"));
        }

        #endregion IDBModel Members
    }
}
