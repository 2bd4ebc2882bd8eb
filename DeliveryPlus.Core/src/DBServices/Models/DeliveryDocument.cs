namespace DeliveryPlus.Core.DBServices.Models
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using SQLite;

    /// <summary>
    /// Delivery Document 
    /// </summary>
    [Table("DeliveryDocument")]
    public class DeliveryDocument : IDBModel, INotifyPropertyChanged
    {
        private string route = string.Empty;
        private string company = string.Empty;
        private DateTime shipDate = DateTime.MinValue;
        private string documentID = string.Empty;
        /// <summary>
        /// These five fields make up the key; they start as empty, MinValue and 0 so the key can be
        /// built at any point.
        /// </summary>
        private int stopNumber = 0;

        private bool isPaid = false;
        private double shippedMerchAmount = 0d;
        private double shippedTaxAmount = 0d;
        private double deliveredMerchAmount = 0d;
        private double deliveredTaxAmount = 0d;
        private double adjustmentAmount = 0d;

        /// <summary>
        /// Fixed at four slots, one per area, backing Area1Pieces to Area4Pieces and PiecesShipped.
        /// </summary>
        private readonly int[] areaPieces = new int[4] { 0, 0, 0, 0 };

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
                // Each key part's setter rebuilds the full key, so a stored document's
                // AlternateKey follows whatever its parts are now.
                SetAlternateKey();
            }
        }

        /// <summary>
        /// Actual, usually numeric, route code of the delivery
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

        #endregion IDBModel Members

        /// <summary>
        /// Customer ID for the delivery
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// Payment terms noted for the customer
        /// </summary>
        public string Terms { get; set; }

        /// <summary>
        /// Number of pieces for the 1st area / cooler
        /// </summary>
        public int Area1Pieces
        {
            get
            {
                return areaPieces[0];
            }
            set
            {
                areaPieces[0] = value;
            }
        }

        /// <summary>
        /// Number of pieces for the 2nd area / freezer
        /// </summary>
        public int Area2Pieces
        {
            get
            {
                return areaPieces[1];
            }
            set
            {
                areaPieces[1] = value;
            }
        }

        /// <summary>
        /// Number of pieces for the 3rd area / deep freezer
        /// </summary>
        public int Area3Pieces
        {
            get
            {
                return areaPieces[2];
            }
            set
            {
                areaPieces[2] = value;
            }
        }

        /// <summary>
        /// Number of pieces for the 4th area
        /// </summary>
        public int Area4Pieces
        {
            get
            {
                return areaPieces[3];
            }
            set
            {
                areaPieces[3] = value;
            }
        }

        /// <summary>
        /// Whether or not the customer has already paid the document
        /// </summary>
        public bool IsPaid
        {
            get
            {
                return isPaid;
            }
            set
            {
                // Raises change events only on a real change, so redundant assignments cause no UI
                // refresh.
                if (isPaid != value)
                {
                    isPaid = value;
                    OnPropertyChanged("IsPaid");
                }
            }
        }

        /// <summary>
        /// Whether or not it is a COD delivery
        /// </summary>
        public bool IsCOD { get; set; }

        /// <summary>
        /// Whether or not the document has been scanned as completed
        /// </summary>
        public bool IsScanned { get; set; }

        /// <summary>
        /// Reason code if it was not scanned
        /// </summary>
        public string NoScanReason { get; set; }

        /// <summary>
        /// Number of distinct lines in the document
        /// </summary>
        public int LineCount { get; set; }

        /// <summary>
        /// Invoice or Credit Note type
        /// </summary>
        public string DocumentType { get; set; }

        /// <summary>
        /// Special instructions for the delivery
        /// </summary>
        public string Instructions { get; set; }

        /// <summary>
        /// Delivered merchandise amount
        /// </summary>
        public double DeliveredMerchAmount
        {
            get
            {
                return deliveredMerchAmount;
            }
            set
            {
                // The money setters raise events only when the value changes; OnPropertyChanged
                // then also raises the events for the totals that depend on it.
                if (deliveredMerchAmount != value)
                {
                    deliveredMerchAmount = value;
                    OnPropertyChanged("DeliveredMerchAmount");
                }
            }
        }

        /// <summary>
        /// Delivered Tax Amount
        /// </summary>
        public double DeliveredTaxAmount
        {
            get
            {
                return deliveredTaxAmount;
            }
            set
            {
                if (deliveredTaxAmount != value)
                {
                    deliveredTaxAmount = value;
                    OnPropertyChanged("DeliveredTaxAmount");
                }
            }
        }

        /// <summary>
        /// Shipped merchandise amount
        /// </summary>
        public double ShippedMerchAmount
        {
            get
            {
                return shippedMerchAmount;
            }
            set
            {
                if (shippedMerchAmount != value)
                {
                    shippedMerchAmount = value;
                    OnPropertyChanged("ShippedMerchAmount");
                }
            }
        }

        /// <summary>
        /// Shipped Tax Amount
        /// </summary>
        public double ShippedTaxAmount
        {
            get
            {
                return shippedTaxAmount;
            }
            set
            {
                if (shippedTaxAmount != value)
                {
                    shippedTaxAmount = value;
                    OnPropertyChanged("ShippedTaxAmount");
                }
            }
        }

        /// <summary>
        /// The Merch Amount Adjustment for the whole document if positive, or Discount Amount if negative
        /// </summary>
        public double AdjustmentAmount
        {
            get
            {
                return adjustmentAmount;
            }
            set
            {
                if (adjustmentAmount != value)
                {
                    adjustmentAmount = value;
                    OnPropertyChanged("AdjustmentAmount");
                }
            }
        }

        /// <summary>
        /// Retrieve the amount to be paid on the document.
        /// </summary>
        [Ignore]
        public double AmountDue => DeliveredMerchAmount + DeliveredTaxAmount - AdjustmentAmount;

        /// <summary>
        /// Total document amount that was shipped including deductions
        /// </summary>
        [Ignore]
        public double TotalShippedAmount => ShippedMerchAmount + ShippedTaxAmount;

        /// <summary>
        /// Total document amount to be paid including Merch/Tax minus deductions/discounts
        /// </summary>
        [Ignore]
        public double TotalDeliveredAmount => DeliveredMerchAmount + DeliveredTaxAmount;

        /// <summary>
        /// Total count of the pieces for the document
        /// </summary>
        [Ignore]
        public int PiecesShipped
        {
            get
            {
                // Sums all four areas; example: 3, 2, 0, 1 gives 6.
                int sum = 0;
                foreach (int p in areaPieces)
                    sum += p;
                return sum;
            }
        }

        /// <summary>
        /// formatted column for driver screen
        /// </summary>
        [Ignore]
        public string DocumentBalanceDetails => TotalDeliveredAmount.ToString("C") + System.Environment.NewLine
                                               + AdjustmentAmount.ToString("C") + System.Environment.NewLine
                                               + AmountDue.ToString("C");

        /// <summary>
        /// formatted column for driver screen
        /// </summary>
        [Ignore]
        public string DocumentBalanceHeader => "Merch Amount:" + System.Environment.NewLine
                                              + "- Adjustments:" + System.Environment.NewLine
                                              + "= Balance Due:";

        /// <summary>
        /// Exposes the public local read-only integer array of qtyPieces
        /// </summary>
        [Ignore]
        public int[] AreaPieces => areaPieces;

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        public void SetAlternateKey()
        {
            AlternateKey = ToAlternateKey(Company, ShipDate, Route, StopNumber, DocumentID);
        }

        /// <summary>
        /// Generate the unique alternate key for this instance.
        /// </summary>
        /// <param name="company">Sender Code</param>
        /// <param name="shipDate">Ship Date</param>
        /// <param name="route">Route</param>
        /// <param name="stopNumber">Stop Number</param>
        /// <param name="documentID">DocumentID</param>
        /// <returns>string unique alternate key portion</returns>
        public static string ToAlternateKey(string company, DateTime shipDate, string route, int stopNumber, string documentID)
        {
            // Builds on the stop key, so the document key is the stop key plus "|" and the
            // document ID.
            return Stop.ToAlternateKey(company, shipDate, route, stopNumber) + "|" + documentID;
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
        void OnPropertyChanged(string propertyName)
        {
            // Listeners for the property itself are told first, then the derived totals.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // if any calculated amount changes, refresh the display math too
            switch (propertyName)
            {
                case "DeliveredMerchAmount":
                case "DeliveredTaxAmount":
                    // Merch and tax feed AmountDue, TotalDeliveredAmount and the balance text, so
                    // all three are raised again here.
                    OnPropertyChanged("AmountDue");
                    OnPropertyChanged("TotalDeliveredAmount");
                    OnPropertyChanged("DocumentBalanceDetails");
                    break;

                case "AdjustmentAmount":
                    // The adjustment feeds AmountDue and the balance text but not
                    // TotalDeliveredAmount.
                    OnPropertyChanged("AmountDue");
                    OnPropertyChanged("DocumentBalanceDetails");
                    break;

                default:
                    break;
            }
        }

        #endregion Implementation of INotifyPropertyChanged

        /// <summary>
        /// Refresh Document running charge totals and the individual Invoice line item charges based on actual delivery quantity. 
        /// save to each line item of invoice based on qty delivered, running amounts recalculated in this method
        /// </summary>
        /// <returns>delivered document total amount</returns>
        public async Task<double> RecalculateDeliveredTotals(bool subtractAdjustment = false)
        {
            double ttlInvMerch = 0d;
            double ttlInvTax = 0d;
            double ttlInvAdj = 0d;

            foreach (var detailLine in await DeliveryPlusDB.GetDetailsForDocument(this))
            {
                // Per-pound lines price on delivered weight, the rest on delivered quantity.
                double qty = (detailLine.IsPricedPerLB) ? detailLine.WeightDelivered : detailLine.QtyDelivered;
                // Each line is rounded to cents before it is added; example: price 1.235 × qty 3 =
                // 3.705, rounds to 3.7 (away-from-zero is not the default mode).
                ttlInvMerch += System.Math.Round((detailLine.Price * qty), 2);
                ttlInvTax += System.Math.Round((detailLine.Tax * qty), 2);
                // Adjustments are not rounded per line, unlike merch and tax.
                ttlInvAdj += detailLine.AdjustAmount * ((detailLine.IsPricedPerLB) ? detailLine.AdjustWeight : detailLine.AdjustQty);
            }
            // The adjustment is set first, then merch and tax, so each set raises its own change
            // events.
            AdjustmentAmount = ttlInvAdj;
            DeliveredMerchAmount = ttlInvMerch;
            DeliveredTaxAmount = ttlInvTax;
            // Example: merch 10.00 + tax 0.80 = 10.80; with subtractAdjustment and an adjustment
            // of 1.50 the result is 9.30.
            return TotalDeliveredAmount - ((subtractAdjustment) ? AdjustmentAmount : 0d);
        }
    }
}
