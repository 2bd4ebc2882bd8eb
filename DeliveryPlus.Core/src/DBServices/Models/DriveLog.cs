namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using SQLite;

    /// <summary>
    /// Keep track of driving events throughout the driver's day
    /// </summary>
    [Table("DriveLog")]
    public class DriveLog : IDBModel
    {
        /// <summary>
        /// Replaced in the constructor, so a new entry never keeps the empty Guid.
        /// </summary>
        private Guid logID = Guid.Empty;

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

        #endregion IDBModel Members

        /// <summary>
        /// Whether or not it has been sent to the corporate archives
        /// </summary>
        [Indexed]
        public bool IsSent { get; set; }

        /// <summary>
        /// Unique driver ID value
        /// </summary>
        public string Driver { get; set; }

        /// <summary>
        /// Timestamp for the log entry
        /// </summary>
        public DateTime StampDTTM { get; set; }

        /// <summary>
        /// Tracking device distance reading for the vehicle where it is during the Log Entry
        /// </summary>
        public double Odometer { get; set; }

        /// <summary>
        /// Type code for the kind of log event this is
        /// </summary>
        public string LogType { get; set; }

        /// <summary>
        /// Unique identifier to segregate the packet from other system transmit events" 
        /// </summary>
        public Guid LogID
        {
            get
            {
                return logID;
            }
            set
            {
                logID = value;
                // Reassigning LogID replaces the key, so the setter keeps the two in step.
                SetAlternateKey();
            }
        }

        public DriveLog()
        {
            // Each new entry gets its own Guid, and through it its own key, as soon as it is
            // constructed.
            LogID = Guid.NewGuid();
        }

        /// <summary>
        /// Set the unique alternate key.
        /// </summary>
        public void SetAlternateKey()
        {
            AlternateKey = ToAlternateKey(LogID);
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        /// <param name="logID">logID</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(Guid logID)
        {
            // "N" is 32 hex digits with no hyphens; this class and GPSLog use the same format.
            return logID.ToString("N");
        }
    }
}
