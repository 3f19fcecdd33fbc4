/*
 * Holds one line of a goods receipt for UI binding: part details, purchase and receipt quantities,
 * prices and its tote, each property virtual and unvalidated.
 */
namespace GalveTro.UI.Models
{
    public class GoodsReceivingItem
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
        /// The four quantities are independent; the class computes none from the others and never
        /// checks that they agree.
        /// </summary>
        public virtual int QuantityPurchased { get; set; }
        public virtual int QuantityReceived { get; set; }
        public virtual int QuantityThisReceipt { get; set; }
        public virtual int QuantityOutstanding { get; set; }

        public virtual string Symbol { get; set; }
        public virtual decimal UnitPrice { get; set; }
        public virtual decimal InvoicePrice { get; set; }

        public virtual string Tote { get; set; }

        public virtual bool IsProcessed { get; set; }
        /// <summary>
        /// Read-only inverse of IsProcessed.
        /// </summary>
        public virtual bool IsEnabled => !IsProcessed;
    }
}
