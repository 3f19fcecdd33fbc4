using System;
using SQLite;

namespace GalveTro.Core.DataModels
{
    /// <summary>
    /// Local copy of an order that was looked up, keyed by its code.
    /// </summary>
    public class FulfilmentRecord
    {
        [PrimaryKey]
        public string Code { get; set; }
        public int FulfilmentId { get; set; }
        public int QuoteId { get; set; }
        public DateTime Date { get; set; }
        public string CustomerName { get; set; }
        public string PONumber { get; set; }
        public DateTime? EstimatedDeliveryDate { get; set; }
        public string Status { get; set; }
    }
}
