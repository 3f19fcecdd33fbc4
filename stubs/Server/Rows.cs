// Stand-in for the customer's API: the field updates and the processing of picks, receipts and
// invoices, applied to the rows in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GalveTro.Server
{
    public class ResultData
    {
        public string Status { get; set; }
        public string Message { get; set; }
    }

    public static class Rows
    {
        static ResultData Success() => new ResultData { Status = "success" };

        static ResultData Error(string message) => new ResultData { Status = "error", Message = message };

        static IEnumerable<Transaction> Documents(CustomerData customer) =>
            customer.Fulfilments.SelectMany(f => f.PickingSlips.Concat(f.GoodsReceivings).Concat(f.Invoices));

        static decimal Number(string value) => decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);

        public static ResultData Update(CustomerData customer, string idText, string table, string field, string value)
        {
            if (!int.TryParse(idText, out var id)) return Error($"Unknown id {idText}");
            value = value ?? string.Empty;
            switch (table)
            {
                case "Transaction":
                    var document = Documents(customer).FirstOrDefault(t => t.Id == id);
                    if (document == null) return Error($"Unknown id {id} in {table}");
                    switch (field)
                    {
                        case "ActionedBy": document.ActionedBy = value; break;
                        case "LockedBy": document.LockedBy = value; break;
                        case "ExchangeRate": document.ExchangeRate = Number(value); break;
                        case "FreightCost": document.FreightCost = Number(value); break;
                        case "DutyCost": document.DutyCost = Number(value); break;
                        case "ParentCode": document.ParentCode = value; break;
                        case "WaybillNumber": document.WaybillNumber = value; break;
                        case "AmountInvoiceTotal": document.AmountInvoiceTotal = Number(value); break;
                        default: return Error($"Unknown field {field} in {table}");
                    }
                    return Success();

                case "TransactionStockPickItem":
                    var pickLines = customer.Fulfilments.SelectMany(f => f.PickingSlipItems).ToList();
                    if (field == "ToteAll") return ToteAll(pickLines, id, table, l => l.Tote = value);
                    var pick = pickLines.FirstOrDefault(l => l.Id == id);
                    if (pick == null) return Error($"Unknown id {id} in {table}");
                    switch (field)
                    {
                        case "QuantityPicked":
                            pick.QuantityPicked = int.Parse(value, CultureInfo.InvariantCulture);
                            pick.QuantityOutstanding = pick.QuantityAvailable - pick.QuantityCancelled - pick.QuantityTotalPicked - pick.QuantityPicked;
                            break;
                        case "Tote": pick.Tote = value; break;
                        default: return Error($"Unknown field {field} in {table}");
                    }
                    return Success();

                case "TransactionGoodsReceivingItem":
                    var receiveLines = customer.Fulfilments.SelectMany(f => f.GoodsReceivingItems).ToList();
                    if (field == "ToteAll") return ToteAll(receiveLines, id, table, l => l.Tote = value);
                    var receive = receiveLines.FirstOrDefault(l => l.Id == id);
                    if (receive == null) return Error($"Unknown id {id} in {table}");
                    switch (field)
                    {
                        case "QuantityThisReceipt":
                            receive.QuantityThisReceipt = int.Parse(value, CultureInfo.InvariantCulture);
                            receive.QuantityOutstanding = receive.QuantityPurchased - receive.QuantityReceived - receive.QuantityThisReceipt;
                            receive.InvoicePrice = receive.QuantityThisReceipt * receive.UnitPrice;
                            break;
                        case "Tote": receive.Tote = value; break;
                        default: return Error($"Unknown field {field} in {table}");
                    }
                    return Success();

                case "TransactionInvoiceItem":
                    var invoiceLine = customer.Fulfilments.SelectMany(f => f.InvoiceItems).FirstOrDefault(l => l.Id == id);
                    if (invoiceLine == null) return Error($"Unknown id {id} in {table}");
                    if (field != "QuantityThisInvoice") return Error($"Unknown field {field} in {table}");
                    invoiceLine.QuantityThisInvoice = int.Parse(value, CultureInfo.InvariantCulture);
                    invoiceLine.QuantityOutstanding = invoiceLine.QuantitySold - invoiceLine.QuantityDelivered - invoiceLine.QuantityThisInvoice;
                    return Success();

                default:
                    return Error($"Unknown table {table}");
            }
        }

        /// <summary>
        /// Sets the tote on every line of the document with this id.
        /// </summary>
        static ResultData ToteAll<T>(IEnumerable<T> lines, int id, string table, Action<T> setTote) where T : Line
        {
            var documentLines = lines.Where(l => l.TransactionId == id).ToList();
            if (documentLines.Count == 0) return Error($"Unknown id {id} in {table}");
            documentLines.ForEach(setTote);
            return Success();
        }

        static (FulfilmentData, Transaction) Find(CustomerData customer, int id, Func<FulfilmentData, List<Transaction>> documents)
        {
            foreach (var fulfilment in customer.Fulfilments)
            {
                var document = documents(fulfilment).FirstOrDefault(t => t.Id == id);
                if (document != null) return (fulfilment, document);
            }
            return (null, null);
        }

        /// <summary>
        /// Moves this pick's quantities into the lines' totals and marks the slip processed.
        /// </summary>
        public static ResultData ProcessStockPick(CustomerData customer, int id, string user)
        {
            var (fulfilment, slip) = Find(customer, id, f => f.PickingSlips);
            if (slip == null) return Error($"Picking Slip {id} could not be found");
            var lines = fulfilment.PickingSlipItems.Where(l => l.TransactionId == id).ToList();
            if (slip.IsProcessed || lines.All(l => l.QuantityPicked <= 0)) return Error($"Nothing to process on Picking Slip {slip.Code}");
            foreach (var line in lines)
            {
                line.QuantityTotalPicked += Math.Max(line.QuantityPicked, 0);
                line.QuantityPicked = 0;
                line.QuantityOutstanding = line.QuantityAvailable - line.QuantityCancelled - line.QuantityTotalPicked;
                line.IsProcessed = line.QuantityOutstanding <= 0;
            }
            Close(slip, user, lines.All(l => l.IsProcessed) ? "Fully Picked" : "Partially Picked");
            return Success();
        }

        public static ResultData ProcessGoodsReceiving(CustomerData customer, int id, string user)
        {
            var (fulfilment, voucher) = Find(customer, id, f => f.GoodsReceivings);
            if (voucher == null) return Error($"Goods Receiving {id} could not be found");
            var lines = fulfilment.GoodsReceivingItems.Where(l => l.TransactionId == id).ToList();
            if (voucher.IsProcessed || lines.All(l => l.QuantityThisReceipt <= 0)) return Error($"Nothing to process on Goods Receiving {voucher.Code}");
            foreach (var line in lines)
            {
                line.QuantityReceived += Math.Max(line.QuantityThisReceipt, 0);
                line.QuantityThisReceipt = 0;
                line.QuantityOutstanding = line.QuantityPurchased - line.QuantityReceived;
                line.IsProcessed = line.QuantityOutstanding <= 0;
            }
            Close(voucher, user, lines.All(l => l.IsProcessed) ? "All Goods Received" : "Partially Received");
            return Success();
        }

        public static ResultData ProcessInvoice(CustomerData customer, int id, string user)
        {
            var (fulfilment, invoice) = Find(customer, id, f => f.Invoices);
            if (invoice == null) return Error($"Invoice {id} could not be found");
            var lines = fulfilment.InvoiceItems.Where(l => l.TransactionId == id).ToList();
            if (invoice.IsProcessed || lines.All(l => l.QuantityThisInvoice <= 0)) return Error($"Nothing to process on Invoice {invoice.Code}");
            foreach (var line in lines)
            {
                var packed = Math.Max(line.QuantityThisInvoice, 0);
                line.QuantityDelivered += packed;
                line.QuantityAvailableToInvoice -= packed;
                line.QuantityThisInvoice = 0;
                line.QuantityOutstanding = line.QuantitySold - line.QuantityDelivered;
                line.IsProcessed = line.QuantityOutstanding <= 0;
            }
            Close(invoice, user, "Goods Dispatched");
            return Success();
        }

        static void Close(Transaction document, string user, string status)
        {
            document.IsProcessed = true;
            document.Status = status;
            document.ActionedBy = string.IsNullOrEmpty(document.ActionedBy) ? user : document.ActionedBy;
            document.LockedBy = string.Empty;
        }
    }
}
