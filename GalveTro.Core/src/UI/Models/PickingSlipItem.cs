/*
 * Holds one picking line for UI binding: the part, the inventory item and location it comes from,
 * picked and outstanding quantities, buyout details and the target tote, all virtual properties
 * with no validation.
 */
namespace GalveTro.UI.Models
{
    public class PickingSlipItem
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

        public virtual decimal WeightKG { get; set; }

        /// <summary>
        /// InventoryItemId and InventoryLocationId are plain ints, with Warehouse and BinLocation
        /// carried alongside as text; nothing here keeps the ids and names in step.
        /// </summary>
        public virtual int InventoryItemId { get; set; }
        public virtual int InventoryLocationId { get; set; }
        public virtual int QuantityAvailable { get; set; }
        public virtual int QuantityPicked { get; set; }
        public virtual int QuantityOutstanding { get; set; }

        public virtual string Warehouse { get; set; }
        public virtual string BinLocation { get; set; }

        public virtual string Tote { get; set; }

        public virtual int QuantityTotalPicked { get; set; }
        public virtual int QuantityCancelled { get; set; }
        public virtual bool IsFindStock { get; set; }
        public virtual int OtherStock { get; set; }

        /// <summary>
        /// IsBuyout and the int Buyout are separate properties; neither is derived from the other.
        /// </summary>
        public virtual bool IsBuyout { get; set; }
        public virtual int Buyout { get; set; }

        public virtual bool IsProcessed { get; set; }
        public virtual bool IsEnabled => !IsProcessed;
    }
}
