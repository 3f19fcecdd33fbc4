// Stand-in for the customer's web API and the paired web page's SignalR hub, which can't be had
// here: the registration API (/api/auth), the customer's mobile API (/api/mobile) and the hub
// (/ScanHub), doing their work for real over the seed data, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GalveTro.Server
{
    public static class StandInServer
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Builds the server on 127.0.0.1:port over the seed file; the caller starts it.
        /// </summary>
        public static (WebApplication App, State State) Build(int port, string authToken, string seedFile)
        {
            var state = new State { Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile), Json) };
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(state);
            builder.Services.AddSignalR();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();

            var auth = app.MapGroup("/api/auth");
            auth.AddEndpointFilter(async (context, next) =>
                context.HttpContext.Request.Headers.Authorization == authToken ? await next(context) : Results.Unauthorized());
            auth.MapPost("/register", (DeviceData device, HttpRequest request) => Locked(state, () =>
            {
                var customer = state.Seed.Customers.FirstOrDefault(c => c.Code.Equals(device.CustomerCode ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                if (customer == null) return new { Error = $"Unknown registration code {device.CustomerCode}" } as object;
                state.Devices[DeviceKey(customer.Code, device.DeviceUniqueId)] = device;
                return Registration(customer, request);
            }));
            auth.MapPost("/refresh", (DeviceData device, HttpRequest request) => Locked(state, () =>
            {
                var customer = RegisteredCustomer(state, device);
                return customer == null ? new { Error = "This device is not registered" } : Registration(customer, request);
            }));
            auth.MapPost("/unregister", (DeviceData device) => Locked(state, () =>
            {
                var customer = RegisteredCustomer(state, device);
                if (customer == null) return new { Error = "This device is not registered" };
                state.Devices.Remove(DeviceKey(customer.Code, device.DeviceUniqueId));
                return new { Error = (string)null };
            }));

            var mobile = app.MapGroup("/api/mobile");
            mobile.AddEndpointFilter(async (context, next) =>
            {
                var customer = state.Seed.Customers.FirstOrDefault(c => context.HttpContext.Request.Headers.Authorization == $"Bearer {c.ApiToken}");
                if (customer == null) return Results.Unauthorized();
                context.HttpContext.Items["customer"] = customer;
                return await next(context);
            });
            mobile.MapPost("/authenticate", (LoginData login, HttpContext http) => Locked(state, () =>
            {
                var customer = CustomerOf(http);
                var user = customer.Users.FirstOrDefault(u => (login.Username ?? string.Empty).Equals(u.Email, StringComparison.OrdinalIgnoreCase) || login.Username == u.UserName);
                if (user == null || user.Password != login.Password) return new { Error = "Invalid user or password" } as object;
                return new { customer.Id, customer.Name, user.UserName, customer.Logo };
            }));
            mobile.MapGet("/getstaff", (HttpContext http) => Locked(state, () => new { Staff = CustomerOf(http).Staff }));
            mobile.MapGet("/gettotes", (HttpContext http, int? referenceId) => Locked(state, () =>
                new { Totes = CustomerOf(http).Totes.Where(t => referenceId == null || t.ReferenceId == referenceId).ToList() }));
            mobile.MapGet("/getfulfilment", (HttpContext http, string code) => Locked(state, () =>
            {
                var f = CustomerOf(http).Fulfilments.FirstOrDefault(x => x.Code.Equals(code ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                if (f == null) return new { Error = $"Order {code} could not be found" } as object;
                return new { f.FulfilmentId, f.QuoteId, f.Code, f.Date, f.CustomerName, f.PONumber, f.EstimatedDeliveryDate, f.Status };
            }));
            mobile.MapGet("/getpickingslips", (HttpContext http, int quoteId) => Locked(state, () =>
                OfQuote(http, quoteId, f => new { PickingSlips = f.PickingSlips })));
            mobile.MapGet("/getgoodsreceivings", (HttpContext http, int quoteId) => Locked(state, () =>
                OfQuote(http, quoteId, f => new { GoodsReceivings = f.GoodsReceivings })));
            mobile.MapGet("/getinvoices", (HttpContext http, int quoteId) => Locked(state, () =>
                OfQuote(http, quoteId, f => new { Invoices = f.Invoices })));
            mobile.MapGet("/getpickingslipitems", (HttpContext http, int transactionId) => Locked(state, () =>
                OfTransaction(http, transactionId, f => f.PickingSlips, f => new { PickingSlipItems = f.PickingSlipItems.Where(i => i.TransactionId == transactionId).ToList() })));
            mobile.MapGet("/getgoodsreceivingitems", (HttpContext http, int transactionId) => Locked(state, () =>
                OfTransaction(http, transactionId, f => f.GoodsReceivings, f => new { GoodsReceivingItems = f.GoodsReceivingItems.Where(i => i.TransactionId == transactionId).ToList() })));
            mobile.MapGet("/getinvoiceitems", (HttpContext http, int transactionId) => Locked(state, () =>
                OfTransaction(http, transactionId, f => f.Invoices, f => new { InvoiceItems = f.InvoiceItems.Where(i => i.TransactionId == transactionId).ToList() })));
            mobile.MapGet("/update", (HttpContext http, string id, string table, string field, string value) => Locked(state, () =>
                Rows.Update(CustomerOf(http), id, table, field, value)));
            mobile.MapGet("/processstockpick", (HttpContext http, int transactionId, string user) => Locked(state, () =>
                Rows.ProcessStockPick(CustomerOf(http), transactionId, user)));
            mobile.MapGet("/processgoodsreceiving", (HttpContext http, int transactionId, string user) => Locked(state, () =>
                Rows.ProcessGoodsReceiving(CustomerOf(http), transactionId, user)));
            mobile.MapGet("/processinvoice", (HttpContext http, int transactionId, string user) => Locked(state, () =>
                Rows.ProcessInvoice(CustomerOf(http), transactionId, user)));

            app.MapHub<ScanHub>("/ScanHub");
            return (app, state);
        }

        public class LoginData
        {
            public string Username { get; set; }
            public string Password { get; set; }
        }

        static T Locked<T>(State state, Func<T> answer)
        {
            lock (state) return answer();
        }

        static string DeviceKey(string customerCode, string deviceId) => $"{customerCode}/{deviceId}";

        static CustomerData RegisteredCustomer(State state, DeviceData device) =>
            state.Seed.Customers.FirstOrDefault(c => state.Devices.ContainsKey(DeviceKey(c.Code, device.DeviceUniqueId)) && c.Code.Equals(device.CustomerCode ?? string.Empty, StringComparison.OrdinalIgnoreCase));

        static object Registration(CustomerData customer, HttpRequest request) =>
            new { CustomerCode = customer.Code, customer.Name, APIUrl = $"{request.Scheme}://{request.Host}/api/mobile", APIToken = customer.ApiToken };

        static CustomerData CustomerOf(HttpContext http) => (CustomerData)http.Items["customer"];

        static object OfQuote(HttpContext http, int quoteId, Func<FulfilmentData, object> answer)
        {
            var fulfilment = CustomerOf(http).Fulfilments.FirstOrDefault(f => f.QuoteId == quoteId);
            return fulfilment == null ? new { Error = $"Quote {quoteId} could not be found" } : answer(fulfilment);
        }

        static object OfTransaction(HttpContext http, int transactionId, Func<FulfilmentData, List<Transaction>> documents, Func<FulfilmentData, object> answer)
        {
            var fulfilment = CustomerOf(http).Fulfilments.FirstOrDefault(f => documents(f).Any(t => t.Id == transactionId));
            return fulfilment == null ? new { Error = $"Transaction {transactionId} could not be found" } : answer(fulfilment);
        }
    }
}
