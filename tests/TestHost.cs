/*
 * Boots the PDF plugin inside the engine for tests and gives them helpers to render invoices and
 * packing slips and read the output back as text. Start deletes the installed-plugins file, builds
 * an in-memory store, initializes the engine over it and, unless told not to, installs the plugin
 * and initializes again. Restart reinitializes the static EngineContext and sets the current
 * customer, so every helper that resolves services uses the latest engine. Because the engine and
 * the plugins file are shared by the whole process, the assembly attribute turns off parallel test
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Security;
using UglyToad.PdfPig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nop.Plugin.Misc.Pdf.Tests
{
    /// <summary>
    /// Starts the plugin as the host does: the stand-in's engine over a small store, the plugin installed through its descriptor, the engine built again
    /// </summary>
    public class TestHost
    {
        /// <summary>
        /// Set once in Start from CreateStore and passed to the engine on every Restart.
        /// </summary>
        public MemoryDatabase Database { get; private set; }
        /// <summary>
        /// Admin, Manager and Shopper are assigned inside CreateStore, so they stay null until
        /// Start has run.
        /// </summary>
        public Customer Admin { get; private set; }
        public Customer Manager { get; private set; }
        public Customer Shopper { get; private set; }

        public static TestHost Start(bool install = true)
        {
            // Clears any install recorded by an earlier test, so each host starts with the plugin
            // not installed.
            File.Delete(PluginManager.InstalledPluginsFilePath);
            Directory.CreateDirectory(CommonHelper.MapPath("~/content/images/thumbs/"));
            var host = new TestHost();
            host.Database = host.CreateStore();
            // The first Restart must come before Install, because Plugin resolves through the
            // engine.
            host.Restart();
            if (install)
            {
                host.Plugin.Install();
                // The engine is built again so that it reflects the state after Install has run.
                host.Restart();
            }
            return host;
        }

        /// <summary>
        /// The work context is resolved from the engine that was just built, so the customer must
        /// be set after Initialize. Every call without an argument resets the current customer to
        /// Admin.
        /// </summary>
        public void Restart(Customer customer = null)
        {
            EngineContext.Initialize(Database);
            Resolve<IWorkContext>().CurrentCustomer = customer ?? Admin;
        }

        public T Resolve<T>() where T : class
        {
            return EngineContext.Current.Resolve<T>();
        }

        public PdfPlugin Plugin
        {
            // The descriptor is looked up by system name across all load modes on each access.
            get { return new PluginFinder().GetPluginDescriptorBySystemName("Misc.PDF", LoadPluginsMode.All).Instance<PdfPlugin>(); }
        }

        public void SetSetting(string key, object value, int storeId = 0)
        {
            Resolve<ISettingService>().SetSetting(key, value, storeId);
        }

        public Order Order(int id)
        {
            // Uses First, so an id with no matching order throws instead of returning null.
            return Database.Orders.First(o => o.Id == id);
        }

        /// <summary>
        /// Renders into a memory stream and returns its bytes. languageId and vendorId default to 0
        /// and are passed through unchanged.
        /// </summary>
        public byte[] PrintInvoices(IList<Order> orders, int languageId = 0, int vendorId = 0)
        {
            using (var stream = new MemoryStream())
            {
                Resolve<IPdfService>().PrintOrdersToPdf(stream, orders, languageId, vendorId);
                return stream.ToArray();
            }
        }

        public byte[] PrintSlips(IList<Shipment> shipments)
        {
            using (var stream = new MemoryStream())
            {
                Resolve<IPdfService>().PrintPackagingSlipsToPdf(stream, shipments);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The words of each page, joined by single spaces
        /// </summary>
        public static string[] Pages(byte[] pdf)
        {
            // For each page, the word texts are joined with spaces, non-breaking spaces become
            // plain spaces, and every whitespace run is collapsed to one space. For example,
            // "12.10" followed by a non-breaking space and "$" comes out as "12.10 $".
            using (var document = PdfDocument.Open(pdf))
                return document.GetPages().Select(p => Regex.Replace(string.Join(" ", p.GetWords().Select(w => w.Text)).Replace('\u00A0', ' '), @"\s+", " ")).ToArray();
        }

        private MemoryDatabase CreateStore()
        {
            var db = new MemoryDatabase();
            db.Languages.Add(new Language { Id = 1, Name = "English", LanguageCulture = "en-US", Published = true, DisplayOrder = 1 });
            db.Languages.Add(new Language { Id = 2, Name = "Deutsch", LanguageCulture = "de-DE", Published = true, DisplayOrder = 2 });
            db.Currencies.Add(new Currency { Id = 1, Name = "US Dollar", CurrencyCode = "USD", DisplayLocale = "en-US" });
            db.Stores.Add(new Store { Id = 1, Name = "Main store", Url = "http://localhost/" });
            // The base weight and dimension settings point at the measure records with Id 1 that
            // are added below.
            db.Settings.Add(new Setting { Name = "pdfsettings.fontfilename", Value = "FreeSerif.ttf" });
            db.Settings.Add(new Setting { Name = "measuresettings.baseweightid", Value = "1" });
            db.Settings.Add(new Setting { Name = "measuresettings.basedimensionid", Value = "1" });
            db.MeasureWeights.Add(new MeasureWeight { Id = 1, Name = "kg" });
            db.MeasureDimensions.Add(new MeasureDimension { Id = 1, Name = "cm" });
            db.Vendors.Add(new Vendor { Id = 1, Name = "Shirt Vendor" });
            db.Vendors.Add(new Vendor { Id = 2, Name = "Mug Vendor" });

            // These properties must be set before NewOrder runs, because NewOrder reads Shopper.
            Admin = new Customer { Id = 1, Email = "admin@shop.test" };
            Admin.CustomerRoles.Add(new CustomerRole { SystemName = SystemCustomerRoleNames.Administrators, Active = true });
            Manager = new Customer { Id = 2, Email = "manager@shop.test" };
            var managers = new CustomerRole { SystemName = "PluginManagers", Active = true };
            // Manager gets only the manage-plugins permission and no administrator role, so tests
            // can check access that rests on that permission alone.
            managers.PermissionRecords.Add(StandardPermissionProvider.ManagePlugins);
            Manager.CustomerRoles.Add(managers);
            Shopper = new Customer { Id = 3, Email = "jane@shop.test" };
            Shopper.CustomerRoles.Add(new CustomerRole { SystemName = "Registered", Active = true });
            db.Customers.AddRange(new[] { Admin, Manager, Shopper });

            var shirt = new Product { Id = 1, Name = "Blue Shirt", Sku = "SHIRT-1", VendorId = 1, Length = 30, Width = 20, Height = 2 };
            var mug = new Product { Id = 2, Name = "Red Mug", Sku = "MUG-2", VendorId = 2, Length = 10, Width = 10, Height = 12 };
            db.Products.AddRange(new[] { shirt, mug });
            var country = new Country { Id = 1, Name = "Germany", SubjectToVat = true };
            var address = new Address { FirstName = "Jane", LastName = "Doe", Email = "jane@shop.test", Address1 = "Main Street 5", City = "Berlin", ZipPostalCode = "10115", Country = country };

            var first = NewOrder(1, address);
            // Line totals follow from the unit prices times the quantity: 2 × 10 = 20 without tax
            // and 2 × 12.10 = 24.20 with tax.
            first.OrderItems.Add(new OrderItem { Id = 11, Product = shirt, Quantity = 2, UnitPriceInclTax = 12.10m, UnitPriceExclTax = 10m, PriceInclTax = 24.20m, PriceExclTax = 20m, ItemWeight = 0.4m });
            first.OrderItems.Add(new OrderItem { Id = 12, Product = mug, Quantity = 1, UnitPriceInclTax = 6.05m, UnitPriceExclTax = 5m, PriceInclTax = 6.05m, PriceExclTax = 5m, ItemWeight = 0.3m });
            // Subtotal 24.20 + 6.05 = 30.25 with tax. Tax is 30.25 − 25 = 5.25. The total is 30.25
            // + 4.75 shipping = 35.00.
            first.OrderSubtotalInclTax = 30.25m;
            first.OrderShippingInclTax = 4.75m;
            first.OrderTax = 5.25m;
            first.OrderTotal = 35.00m;
            // One note is shown to the customer and one is not, so output can be checked for which
            // notes appear.
            first.OrderNotes.Add(new OrderNote { Note = "Please ring twice", DisplayToCustomer = true, CreatedOnUtc = new DateTime(2026, 12, 1) });
            first.OrderNotes.Add(new OrderNote { Note = "Internal remark", DisplayToCustomer = false, CreatedOnUtc = new DateTime(2026, 12, 1) });
            var shipment = new Shipment { Id = 7, Order = first, OrderId = 1, TrackingNumber = "TRACK-0042", TotalWeight = 1.1m, CreatedOnUtc = new DateTime(2026, 12, 2) };
            // The shipment covers only order item 11 (the two shirts), not the mug.
            shipment.ShipmentItems.Add(new ShipmentItem { OrderItemId = 11, Quantity = 2 });
            first.Shipments.Add(shipment);

            var second = NewOrder(2, address);
            // 3 × 5 = 15 without tax and 3 × 6.05 = 18.15 with tax. No shipping is set, so the
            // total equals the line price.
            second.OrderItems.Add(new OrderItem { Id = 21, Product = mug, Quantity = 3, UnitPriceInclTax = 6.05m, UnitPriceExclTax = 5m, PriceInclTax = 18.15m, PriceExclTax = 15m });
            second.OrderTotal = 18.15m;
            db.Orders.AddRange(new[] { first, second });
            return db;
        }

        /// <summary>
        /// Every order belongs to Shopper, uses store 1, language 1 and USD at rate 1, and shares
        /// one address for billing and shipping.
        /// </summary>
        private Order NewOrder(int id, Address address)
        {
            return new Order
            {
                Id = id, CustomOrderNumber = id.ToString(), StoreId = 1, CustomerId = Shopper.Id, Customer = Shopper, CustomerLanguageId = 1,
                BillingAddress = address, ShippingAddress = address, CustomerCurrencyCode = "USD", CurrencyRate = 1, ShippingMethod = "Ground",
                PaymentMethodSystemName = "Payments.CheckMoneyOrder", OrderStatus = OrderStatus.Processing, CreatedOnUtc = new DateTime(2026, 12, 1, 10, 0, 0),
            };
        }
    }
}
