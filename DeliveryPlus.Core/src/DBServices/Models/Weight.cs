/*
 * Describes the SQLite row for one weight reading on a delivery document line, identified by an
 * auto-increment ID and an indexed alternate key. Company, route, ship date, stop number, document
 * ID, line number and weight number each rebuild the key when set, so it follows the latest
 * values. The key extends the document detail line's key with the weight number.
 */
using DeliveryPlus.Core.Enums;
using SQLite;
using System;

namespace DeliveryPlus.Core.DBServices.Models
{
    [Table("Weight")]
    public class Weight : IDBModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Indexed]
        public string AlternateKey { get; set; }
        /// <summary>
        /// Fixed at false with no setter, so this model always reports that a blank alternate key
        /// is not allowed.
        /// </summary>
        public bool AllowBlankAltKey { get { return false; } }

        private string company = string.Empty;
        public string Company { get { return company; } set { company = value; SetAlternateKey(); } }
        private string route = string.Empty;
        public string Route { get { return route; } set { route = value; SetAlternateKey(); } }
        private DateTime shipDate = DateTime.MinValue;
        public DateTime ShipDate { get { return shipDate; } set { shipDate = value; SetAlternateKey(); } }
        private int stopNumber;
        public int StopNumber { get { return stopNumber; } set { stopNumber = value; SetAlternateKey(); } }
        private string documentID = string.Empty;
        public string DocumentID { get { return documentID; } set { documentID = value; SetAlternateKey(); } }
        private int lineNumber;
        public int LineNumber { get { return lineNumber; } set { lineNumber = value; SetAlternateKey(); } }
        private int weightNumber;
        public int WeightNumber { get { return weightNumber; } set { weightNumber = value; SetAlternateKey(); } }
        public double WeightShip { get; set; }
        public bool IsDelivered { get; set; }

        public Weight() { }

        public void SetAlternateKey()
        {
            this.AlternateKey = ToAlternateKey(this.Company,
                this.Route, this.ShipDate, this.StopNumber, this.DocumentID, this.LineNumber, this.WeightNumber);
        }

        public static string ToAlternateKey(
            string company, string route, DateTime shipDate, int stopNumber, string documentID, int lineNumber, int weightNumber)
        {
            // Appends "|" and the weight number to the detail-line key built from the other six
            // parts; weight 2 adds "|2". The detail key takes ship date before route, unlike this
            // method's own parameter order.
            return DeliveryDocumentDetail.ToAlternateKey(company, shipDate, route, stopNumber, documentID, lineNumber) + "|" + weightNumber.ToString();
        }
    }
}
