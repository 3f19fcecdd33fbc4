// Stand-in for the customer's servers: the seed data's shape and the state the server keeps in
// memory for the life of the process.
using System;
using System.Collections.Generic;

namespace GalveTro.Server
{
    public class Seed
    {
        public List<CustomerData> Customers { get; set; } = new List<CustomerData>();
    }

    public class CustomerData
    {
        public string Code { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string ApiToken { get; set; }
        public byte[] Logo { get; set; }
        public List<UserData> Users { get; set; } = new List<UserData>();
        public List<StaffData> Staff { get; set; } = new List<StaffData>();
        public List<ToteData> Totes { get; set; } = new List<ToteData>();
        public List<FulfilmentData> Fulfilments { get; set; } = new List<FulfilmentData>();
    }

    public class UserData
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
    }

    public class StaffData
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class ToteData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// The order (fulfilment id) the tote is set aside for.
        /// </summary>
        public int? ReferenceId { get; set; }
    }

    public class FulfilmentData
    {
        public int FulfilmentId { get; set; }
        public int QuoteId { get; set; }
        public string Code { get; set; }
        public DateTime Date { get; set; }
        public string CustomerName { get; set; }
        public string PONumber { get; set; }
        public DateTime? EstimatedDeliveryDate { get; set; }
        public string Status { get; set; }
        public List<Transaction> PickingSlips { get; set; } = new List<Transaction>();
        public List<Transaction> GoodsReceivings { get; set; } = new List<Transaction>();
        public List<Transaction> Invoices { get; set; } = new List<Transaction>();
        public List<PickLine> PickingSlipItems { get; set; } = new List<PickLine>();
        public List<ReceiveLine> GoodsReceivingItems { get; set; } = new List<ReceiveLine>();
        public List<InvoiceLine> InvoiceItems { get; set; } = new List<InvoiceLine>();
    }

    /// <summary>
    /// A picking slip, goods receiving voucher or invoice; ids are unique across the three.
    /// </summary>
    public class Transaction
    {
        public int Id { get; set; }
        public int TransactionId { get; set; }
        public int ParentId { get; set; }
        public DateTime Date { get; set; }
        public string Code { get; set; }
        public string ExternalCode { get; set; }
        public int Revision { get; set; }
        public string Customer { get; set; }
        public string Supplier { get; set; }
        public int TypeId { get; set; }
        public string Status { get; set; }
        public decimal ExchangeRate { get; set; }
        public decimal FreightCost { get; set; }
        public decimal DutyCost { get; set; }
        public string ParentCode { get; set; }
        public string WaybillNumber { get; set; }
        public decimal AmountInvoiceTotal { get; set; }
        public string Note { get; set; }
        public string ActionedBy { get; set; }
        public string LockedBy { get; set; }
        public bool IsProcessed { get; set; }
    }

    public abstract class Line
    {
        public int Id { get; set; }
        public int TransactionId { get; set; }
        public string PartNumber { get; set; }
        public string PartMasterNumber { get; set; }
        public string PartName { get; set; }
        public string LabelType { get; set; }
        public string Brand { get; set; }
        public string Condition { get; set; }
        public int QuantityOutstanding { get; set; }
        public bool IsProcessed { get; set; }
    }

    public class PickLine : Line
    {
        public string Warehouse { get; set; }
        public string BinLocation { get; set; }
        public int QuantityAvailable { get; set; }
        public int QuantityPicked { get; set; }
        public int QuantityTotalPicked { get; set; }
        public int QuantityCancelled { get; set; }
        public string Tote { get; set; }
    }

    public class ReceiveLine : Line
    {
        public int LeadTimeId { get; set; }
        public string LeadTime { get; set; }
        public int QuantityPurchased { get; set; }
        public int QuantityReceived { get; set; }
        public int QuantityThisReceipt { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal InvoicePrice { get; set; }
        public string Tote { get; set; }
    }

    public class InvoiceLine : Line
    {
        public int LeadTimeId { get; set; }
        public string LeadTime { get; set; }
        public int QuantitySold { get; set; }
        public int QuantityDelivered { get; set; }
        public int QuantityAvailableToInvoice { get; set; }
        public int QuantityThisInvoice { get; set; }
        public decimal UnitPrice { get; set; }
        public string Totes { get; set; }
    }

    public class DeviceData
    {
        public string CustomerCode { get; set; }
        public string DeviceUniqueId { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string Idiom { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// What the server holds while it runs: the seed's rows as changed since, the registered
    /// devices, and the calls made to each paired web page's session.
    /// </summary>
    public class State
    {
        public Seed Seed { get; set; }
        public Dictionary<string, DeviceData> Devices { get; } = new Dictionary<string, DeviceData>();
        public Dictionary<string, List<string>> HubCalls { get; } = new Dictionary<string, List<string>>();
    }
}
