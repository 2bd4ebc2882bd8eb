namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using System.ComponentModel;
    using SQLite;

    [Table("DeliveryDocumentDetail")]
    public class DeliveryDocumentDetail : IDBModel, INotifyPropertyChanged
    {
        private string route = string.Empty;
        private string company = string.Empty;
        private DateTime shipDate = DateTime.MinValue;
        private string documentID = string.Empty;
        private int stopNumber = 0;
        private int lineNumber = 0;

        /// <summary>
        /// Backing field so QtyDelivered can raise change events.
        /// </summary>
        private int qtyDlv = 0;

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
        /// Delivery Document Stop number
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
        /// Document number
        /// </summary>
        public string DocumentID
        {
            get
            {
                return documentID;
            }
            set
            {
                documentID = value;
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Inbound manifested Line Number 
        /// </summary>
        public int LineNumber
        {
            get
            {
                return lineNumber;
            }
            set
            {
                lineNumber = value;
                // The line key is the document key plus "|" and the line number; each part's
                // setter rebuilds it.
                SetAlternateKey();
            }
        }

        #endregion IDBModel Members

        /// <summary>
        /// Price for the item - 4 decimal places values USD/kg also for 'by the pack' items
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Tax amount per kg
        /// </summary>
        public double Tax { get; set; }

        /// <summary>
        /// The # of pieces in a LB
        /// </summary>
        public double PriceFactor { get; set; }

        /// <summary>
        /// Whether or not it is priced per lb
        /// </summary>
        public bool IsPricedPerLB { get; set; }

        /// <summary>
        /// Whether or not the item is a 'stock' item
        /// </summary>
        public bool IsStocked { get; set; }

        /// <summary>
        /// Quantity shipped
        /// </summary>
        public double QtyShipped { get; set; }

        /// <summary>
        /// Weight shipped
        /// </summary>
        public double WeightShipped { get; set; }

        /// <summary>
        /// Weight delivered
        /// </summary>
        public double WeightDelivered { get; set; }

        /// <summary>
        /// Weight count
        /// </summary>
        public int WeightCount { get; set; }

        /// <summary>
        /// Barcode identifying this off-screen backing manifest line in a scan
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// The stocking number of the item
        /// </summary>
        public string Item { get; set; }

        /// <summary>
        /// The units' abbreviation (CA, PC, etc)
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Description of the item
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// # of items in the pack
        /// </summary>
        public string Pack { get; set; }

        /// <summary>
        /// The cooler type description
        /// </summary>
        public string PieceType { get; set; }

        /// <summary>
        /// Brand of the item
        /// </summary>
        public string Brand { get; set; }

        /// <summary>
        /// Reason code on the invoice detail if it was not scannable
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Number of this item codes scanned for delivery
        /// </summary>
        public int QtyScannedForDelivery { get; set; }

        /// <summary>
        /// Amount of the item actually delivered
        /// </summary>
        public int QtyDelivered { get { return qtyDlv; } set
            {
                // if any calculated amount changes, refresh the display math too
                if (qtyDlv != value)
                {
                    // Only a real change is stored and announced, so QtyRemaining is raised only
                    // when it can change.
                    qtyDlv = value;
                    OnPropertyChanged("QtyDelivered");
                }
            } }

        /// <summary>
        /// Time of the last scanning efforts for the line item
        /// </summary>
        public DateTime LastScanTime { get; set; }

        /// <summary>
        /// Adjustment Amount
        /// </summary>
        public double AdjustAmount { get; set; }

        /// <summary>
        /// Adjustment Qty
        /// </summary>
        public double AdjustQty { get; set; }

        /// <summary>
        /// Adjustment Weight
        /// </summary>
        public double AdjustWeight { get; set; }

        /// <summary>
        /// Adjustment Reason Code
        /// </summary>
        public string AdjustReason { get; set; }

        /// <summary>
        /// Send email to this recipient
        /// </summary>
        public bool SendAdjustmentEmail { get; set; }

        /// <summary>
        /// Email to recipient
        /// </summary>
        public string AdjustmentEmailTo { get; set; }

        /// <summary>
        /// email sent
        /// </summary>
        public bool IsAdjustmentEmailSent { get; set; }

        /// <summary>
        /// Write the adjustment field as an Out
        /// </summary>
        public bool IsAdjustmentTypeOut { get; set; }

        /// <summary>
        /// Missing/visibly damaged or Temperature Scan Reason
        /// </summary>
        public string NoScanReason { get; set; }

        /// <summary>
        /// Path and filename of the missing / damaged photo for this Line code
        /// </summary>
        public string PhotoFilename { get; set; }

        /// <summary>
        /// DELIVERED Credit Note pointer for the delta.
        /// </summary>
        public string CreditNote { get; set; }

        public override string ToString()
        {
            // A line whose item was never set shows an empty item.
            return LineNumber.ToString() + " " + Item?.Trim() + " " + Description;
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        public void SetAlternateKey()
        {
            AlternateKey = ToAlternateKey(Company, ShipDate, Route, StopNumber, DocumentID, LineNumber);
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        /// <param name="company">Sender Code</param>
        /// <param name="shipDate">Ship Date</param>
        /// <param name="route">Route</param>
        /// <param name="stopNumber">Stop Number</param>
        /// <param name="documentID">Document ID</param>
        /// <param name="lineNumber">Line Number</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(string company, DateTime shipDate, string route, int stopNumber, string documentID, int lineNumber)
        {
            // Example ending: document key + "|7" for line 7; the line number is not zero-padded.
            return DeliveryDocument.ToAlternateKey(company, shipDate, route, stopNumber, documentID) + "|" + lineNumber.ToString();
        }

        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// INotifyPropertyChanged event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Send a PropertyChanged event if there are any registered delegates
        /// </summary>
        /// <param name="propertyName">Property changed to propagate</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            switch (propertyName)
            {
                case "QtyDelivered":
                    // QtyRemaining is derived from QtyDelivered, so bound views must hear of it
                    // too.
                    OnPropertyChanged("QtyRemaining");
                    break;
            }
        }

        #endregion Implementation of INotifyPropertyChanged

        /// <summary>
        /// Count of pieces not yet delivered
        /// </summary>
        [Ignore]
        public int QtyRemaining => System.Math.Max((int)QtyShipped - QtyDelivered, 0);
    }
}
