namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using SQLite;

    [Table("DeliveryLocationLabel")]
    public class DeliveryLocationLabel : IDBModel, IComparable
    {
        private string route = string.Empty;
        private string company = string.Empty;
        private DateTime shipDate = DateTime.MinValue;
        private string labelID = string.Empty;
        /// <summary>
        /// Stop number is part of this key, unlike the LabelDetail key, so the same label can exist
        /// once per stop.
        /// </summary>
        private int stopNumber = 0;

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
        /// Sender code of the delivery
        /// </summary>
        public string Company
        {
            get
            {
                return company;
            }
            set
            {
                company = value;
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Actual usually numeric route code of the delivery
        /// </summary>
        public string Route
        {
            get
            {
                return route;
            }
            set
            {
                route = value;
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Ship date of the delivery
        /// </summary>
        public DateTime ShipDate
        {
            get
            {
                return shipDate;
            }
            set
            {
                shipDate = value;
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Stop number
        /// </summary>
        public int StopNumber
        {
            get
            {
                return stopNumber;
            }
            set
            {
                stopNumber = value;
                SetAlternateKey();
            }
        }

        /// <summary>
        /// LabelID
        /// </summary>
        public string LabelID
        {
            get
            {
                // barcode formatting is case insensitive
                return labelID.ToUpper();
            }
            // A null value throws here, because ToUpper is called on it.
            set
            {
                // barcode formatting is case insensitive
                labelID = value.ToUpper();
                // The stored ID is upper-cased before the key is rebuilt, so scans that differ
                // only in case find the same row.
                SetAlternateKey();
            }
        }

        #endregion IDBModel Members
        
        /// <summary>
        /// Whether or not can be used as a shipped / assembly location
        /// </summary>
        public bool BeginsDelivery { get; set; }

        /// <summary>
        /// Whether or not the data needs to be confirmed as complete
        /// </summary>
        public bool RequiredAtEnd { get; set; }

        /// <summary>
        /// Whether or not it has been scanned
        /// </summary>
        public bool IsScanned { get; set; }

        /// <summary>
        /// Reason for overriding the lot, if it was not able to be scanned
        /// </summary>
        public string OverrideReason { get; set; }

        /// <summary>
        /// Date and time of the no-scan override, if that was the case
        /// </summary>
        public DateTime OverrideDTTM { get; set; }

        /// <summary>
        /// Date and time of the scan
        /// </summary>
        public DateTime ScanDTTM { get; set; }

        public DeliveryLocationLabel()
        {
            // Going through the setters here fills the key at construction.
            Company = string.Empty;
            Route = string.Empty;
            ShipDate = DateTime.MinValue;
            LabelID = string.Empty;
            IsScanned = false;
            OverrideDTTM = DateTime.MinValue;
            ScanDTTM = DateTime.MinValue;
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        public void SetAlternateKey()
        {
            AlternateKey = ToAlternateKey(Company, ShipDate, Route, StopNumber, LabelID);
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        /// <param name="company">Sender code</param>
        /// <param name="shipDate">Date</param>
        /// <param name="route">Route</param>
        /// <param name="StopNumber">Stop Number</param>
        /// <param name="labelID">Label ID</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(string company, DateTime shipDate, string route, int StopNumber, string labelID)
        {
            // barcode formatting is case insensitive
            return string.Concat(company, "|", Converters.DateToKeyValue(shipDate) + "|", route, "|", StopNumber.ToString(), "|", labelID.ToUpper());
        }

        public int CompareTo(object obj)
        {
            // Labels are ordered by their alternate keys.
            return AlternateKey.CompareTo((obj as DeliveryLocationLabel)?.AlternateKey);
        }
    }
}
