namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using SQLite;

    /// <summary>
    /// Keep track of the system logging events (CAB005 and CAB165 messages)
    /// </summary>
    [Table("CommLogEntry")]
    public class CommLogEntry : IDBModel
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
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            // Every entry gets the same empty key, so AlternateKey cannot tell entries apart; look
            // them up by ID or CommandID instead.
            AlternateKey = string.Empty;
        }

        #endregion IDBModel Members

        /// <summary>
        /// Unique ID
        /// </summary>
        public Guid CommandID { get; set; }

        /// <summary>
        /// Source of this comm log entry
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Message for the log entry
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// DateTime marker
        /// </summary>
        public DateTime StampDTTM { get; set; }
    }
}
