namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using DeliveryPlus.Core;
    using SQLite;

    /// <summary>
    /// Line items on a label
    /// </summary>
    public class LabelDetail : IDBModel
    {
        private string company = string.Empty;
        private DateTime shipDate = DateTime.MinValue;
        /// <summary>
        /// Route and stop are not in this key, so a label is unique per company and date only.
        /// </summary>
        private string labelID = string.Empty;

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
                // Each of the three key parts' setters rebuilds the key; setting Route, StopNumber
                // or DocumentID does not touch it.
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
                // The ID is upper-cased before the key is rebuilt, so keys do not depend on scan
                // case.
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

        #endregion IDBModel Members
        
        /// <summary>
        /// Route
        /// </summary>
        public string Route { get; set; }
        
        /// <summary>
        /// Stop number
        /// </summary>
        public int StopNumber { get; set; }

        /// <summary>
        /// Document
        /// </summary>
        public string DocumentID { get; set; }

        /// <summary>
        /// Item number
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// Quantity to pick
        /// </summary>
        public double QtyPick { get; set; }

        /// <summary>
        /// Quantity scanned
        /// </summary>
        public double QtyScan { get; set; }

        /// <summary>
        /// Quantity delivered
        /// </summary>
        public double QtyDelivered { get; set; }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        public void SetAlternateKey()
        {
            // Example form: company|date key|LABEL.
            AlternateKey = ToAlternateKey(Company, ShipDate, LabelID);
        }

        /// <summary>
        /// Generate a unique alternate key from its pieces
        /// </summary>
        /// <param name="company">Sender Code</param>
        /// <param name="shipDate">Date</param>
        /// <param name="labelID">LabelID</param>
        /// <returns></returns>
        public static string ToAlternateKey(string company, DateTime shipDate, string labelID)
        {
            // barcode formatting is case insensitive
            return string.Concat(company, "|", Converters.DateToKeyValue(shipDate), "|", labelID.ToUpper());
        }

        public LabelDetail()
        {
        }
    }
}
