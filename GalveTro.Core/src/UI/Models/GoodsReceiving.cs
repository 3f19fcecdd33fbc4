/*
 * Plain data holder for a goods-receiving header bound by the UI; every member is virtual, and no
 * property validates its value or derives one from another except IsEnabled.
 */
using System;

namespace GalveTro.UI.Models
{
    public class GoodsReceiving
    {
        public virtual int Id { get; set; }
        public virtual int TransactionId { get; set; }

        public virtual int ParentId { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual string Code { get; set; }
        public virtual int Revision { get; set; }
        public virtual string Supplier { get; set; }
        public virtual int BuyoutSupplierId { get; set; }

        public virtual int TypeId { get; set; }
        public virtual string Status { get; set; }

        /// <summary>
        /// ExchangeRate, FreightCost and DutyCost are independent decimals; this class never
        /// combines them into a total.
        /// </summary>
        public virtual decimal ExchangeRate { get; set; }
        public virtual decimal FreightCost { get; set; }
        public virtual decimal DutyCost { get; set; }
        public virtual string ParentCode { get; set; }
        public virtual string WaybillNumber { get; set; }
        public virtual decimal AmountInvoiceTotal { get; set; }
        
        //  audit
        public virtual string Note { get; set; }
        public virtual string CancelReason { get; set; }
        public virtual string ActionedBy { get; set; }
        public virtual string LockedBy { get; set; }

        public virtual bool IsProcessed { get; set; }
        /// <summary>
        /// Derived and never stored: true whenever IsProcessed is false, so a processed receipt
        /// reads as disabled; it changes only through IsProcessed.
        /// </summary>
        public virtual bool IsEnabled => !IsProcessed;
    }
}
