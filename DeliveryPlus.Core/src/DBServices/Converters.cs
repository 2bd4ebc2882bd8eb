/*
 * Turns dates into yyyyMMdd key strings and describes a database table by its name and record
 * count.
 */
using System;

namespace DeliveryPlus.Core.DBServices
{
    public static class Converters
    {
        public static string DateToKeyValue(DateTime date)
        {
            // DateTime.MinValue, treated as no date, yields an empty key.
            return date != DateTime.MinValue ? date.ToString("yyyyMMdd") : string.Empty;
        }
    }

    public class DatabaseTables
    {
        public string TableName { get; set; }
        public int RecordCount { get; set; }
        public string RecordCountStr => this.RecordCount.ToString() + " Records";
    }
}
