namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using SQLite;

    /// <summary>
    /// Delivery vehicle GPS Tracking log
    /// </summary>
    [Table("GPSLog")]
    public class GPSLog : IDBModel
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
        /// Driver name
        /// </summary>
        public string Driver { get; set; }

        /// <summary>
        /// Timestamp of the GPS Log entry
        /// </summary>
        public DateTime StampDTTM { get; set; }

        /// <summary>
        /// GPS Latitude at the time of the log entry
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        /// GPS Longitude at the time of the log entry
        /// </summary>
        public double Lon { get; set; }

        /// <summary>
        /// GPS Speed at the time of the log entry
        /// </summary>
        public double Speed { get; set; }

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
                // The setter keeps the key matching LogID if the ID is reassigned, for example
                // when a row is loaded.
                SetAlternateKey();
            }
        }

        public GPSLog()
        {
            // A fresh Guid per entry gives each GPS point its own key from construction.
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
        /// <param name="logID">Log ID</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(Guid logID)
        {
            // "N" is 32 hex digits without hyphens, the same as DriveLog keys.
            return logID.ToString("N");
        }
    }
}
