/*
 * Holds an invoice header for UI binding, with every member virtual; IsEnabled is the read-only
 * inverse of IsProcessed, so a processed invoice reads as disabled.
 */
using System;

namespace GalveTro.UI.Models
{
    public class Invoice
    {
        public virtual int Id { get; set; }
        public virtual int TransactionId { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual string Code { get; set; }
        /// <summary>
        /// ExternalCode is a separate string from Code; nothing here links the two.
        /// </summary>
        public virtual string ExternalCode { get; set; }
        public virtual int Revision { get; set; }
        public virtual string Customer { get; set; }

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
