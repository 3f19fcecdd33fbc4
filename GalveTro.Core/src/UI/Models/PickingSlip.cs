/*
 * Holds a picking slip header for UI binding; its members match Invoice apart from ExternalCode,
 * and IsEnabled is the read-only inverse of IsProcessed.
 */
using System;

namespace GalveTro.UI.Models
{
    public class PickingSlip
    {
        public virtual int Id { get; set; }
        public virtual int TransactionId { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual string Code { get; set; }
        public virtual int Revision { get; set; }
        public virtual string Customer { get; set; }

        /// <summary>
        /// Status is free text; nothing here restricts its values.
        /// </summary>
        public virtual string Status { get; set; }

        //  audit
        public virtual string Note { get; set; }
        public virtual string CancelReason { get; set; }
        public virtual string ActionedBy { get; set; }
        public virtual string LockedBy { get; set; }

        public virtual bool IsProcessed { get; set; }
        public virtual bool IsEnabled => !IsProcessed;
    }
}
