/*
 * Holds one invoice line for UI binding: part details, sold, delivered and invoiceable quantities,
 * prices and the totes involved, each property virtual.
 */
namespace GalveTro.UI.Models
{
    public class InvoiceItem
    {
        public virtual int Id { get; set; }
        public virtual int TransactionId { get; set; }
        public virtual int QuoteFinalItemId { get; set; }
        public virtual string PartNumber { get; set; }
        public virtual string PartMasterNumber { get; set; }
        public virtual string PartName { get; set; }
        public virtual string LabelType { get; set; }
        public virtual string Brand { get; set; }
        public virtual string Condition { get; set; }

        public virtual string LeadTime { get; set; }
        public virtual int LeadTimeId { get; set; }
        public virtual decimal WeightKG { get; set; }

        /// <summary>
        /// Totes is a single string here, unlike the single Tote on picking and receiving lines.
        /// </summary>
        public virtual string Totes { get; set; }

        /// <summary>
        /// Nothing here derives TotalPrice from UnitPrice or any quantity, or any quantity from the
        /// others; each is set as given.
        /// </summary>
        public virtual int QuantitySold { get; set; }
        public virtual int QuantityDelivered { get; set; }
        public virtual int QuantityAvailableToInvoice { get; set; }
        public virtual int QuantityThisInvoice { get; set; }
        public virtual int QuantityOutstanding { get; set; }

        public virtual decimal UnitPrice { get; set; }
        public virtual decimal TotalPrice { get; set; }

        public virtual bool IsProcessed { get; set; }
        public virtual bool IsEnabled => !IsProcessed;
    }
}
