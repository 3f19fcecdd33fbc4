using System;

namespace GalveTro.Core.Models
{
    /// <summary>
    /// An order, as the API answers it and as its label barcode carries it.
    /// </summary>
    public class Fulfilment
    {
        public int FulfilmentId { get; set; }
        public int QuoteId { get; set; }
        public string Code { get; set; }
        public DateTime Date { get; set; }
        public string CustomerName { get; set; }
        public string PONumber { get; set; }
        public DateTime? EstimatedDeliveryDate { get; set; }
        public string Status { get; set; }
        public string Error { get; set; }
    }
}
