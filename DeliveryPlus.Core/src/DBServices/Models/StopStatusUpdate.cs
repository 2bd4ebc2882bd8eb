/*
 * Describes the SQLite row for a stop status update: its type, text, time, notes, invoice and
 * line. IsSent is indexed so rows can be looked up by their sent state.
 */
using SQLite;
using System;

namespace DeliveryPlus.Core.DBServices.Models
{
    [Table("StockStatusUpdate")]
    public class StopStatusUpdate : IDBModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string AlternateKey { get; set; }
        [Indexed]
        public bool IsSent { get; set; }
        public string Company { get; set; }
        public DateTime ShipDate { get; set; }
        public string Route { get; set; }
        public int StopNumber { get; set; }
        public string StatusUpdateType { get; set; }
        public string StatusUpdateText { get; set; }
        public DateTime StatusUpdateTime { get; set; }
        public string Notes { get; set; }
        public string Invoice { get; set; }
        public int LineNumber { get; set; }

        public void SetAlternateKey()
        {
            // This model keeps no derived key: SetAlternateKey always blanks it, so every row
            // shares an empty key and is told apart only by ID.
            this.AlternateKey = string.Empty;
        }
    }
}
