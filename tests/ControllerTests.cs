/*
 * Drives PdfController through a test host, each test starting its own with TestHost.Start or
 * PdfTests.StartWithoutLogo. The configuration page reads and saves HtmlPdfSettings, either for
 * all stores or for the store scope saved on the admin customer. Templates saved for a language
 * are the ones printing uses when UseLanguage is on. The tests also cover reinstalling string
 * resources, the order-list widget's partial view, and the bulk print action. Printed output is
 * checked as plain text, by joining the page texts that TestHost.Pages reads out of the PDF bytes.
 */
using System.Linq;
using System.Web.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Plugin.Misc.Pdf.Controllers;
using Nop.Plugin.Misc.Pdf.Models;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;

namespace Nop.Plugin.Misc.Pdf.Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// Both IsType checks fail the test unless the action returned a ViewResult whose model is
        /// a ConfigurationModel, so callers get that model or an assertion error.
        /// </summary>
        private static ConfigurationModel Model(ActionResult result)
        {
            return Assert.IsType<ConfigurationModel>(Assert.IsType<ViewResult>(result).Model);
        }

        [Fact]
        public void Configure_shows_the_installed_settings_and_saves_them_for_all_stores()
        {
            var host = TestHost.Start();
            var controller = host.Resolve<PdfController>();

            // ConfigureMenu(null) opens the page with no language chosen. With no store scope
            // saved for the admin, the scope is 0, which stands for all stores.
            var model = Model(controller.ConfigureMenu(null));
            Assert.Equal(host.Resolve<ISettingService>().LoadSetting<HtmlPdfSettings>().Header, model.Header);
            Assert.Equal(10, model.InvoiceMarginTop);
            Assert.Equal(0, model.ActiveStoreScopeConfiguration);
            // The list must hold exactly these two names, in this order.
            Assert.Equal(new[] { "English", "Deutsch" }, model.AvailableLanguage.Select(l => l.Text));

            model.Footer = "<p>New footer</p>";
            model.DiacriticalMarks = true;
            model.SlipPrintCopy = 3;
            // Configure(model) saves and then shows the page again, so the model it returns
            // already carries the new footer. The reload below checks what was actually stored.
            Assert.Equal("<p>New footer</p>", Model(controller.Configure(model)).Footer);

            var settings = host.Resolve<ISettingService>().LoadSetting<HtmlPdfSettings>();
            Assert.Equal("<p>New footer</p>", settings.Footer);
            // The model's DiacriticalMarks maps onto the lower-case diacriticalMarks property of
            // the settings.
            Assert.True(settings.diacriticalMarks);
            Assert.Equal(3, settings.SlipPrintCopy);
        }

        [Fact]
        public void Configure_for_a_store_keeps_overridden_values_and_removes_the_others()
        {
            var host = TestHost.Start();
            // A second store, plus the admin's AdminAreaStoreScopeConfiguration attribute set to
            // 2, puts the controller in that store's scope. Only the footer gets a value of its
            // own for store 2.
            host.Database.Stores.Add(new Store { Id = 2, Name = "Second store", Url = "http://second.localhost/" });
            host.Resolve<IGenericAttributeService>().SaveAttribute(host.Admin, SystemCustomerAttributeNames.AdminAreaStoreScopeConfiguration, 2);
            host.SetSetting("HtmlPdfSettings.Footer", "<p>Store footer</p>", 2);
            var controller = host.Resolve<PdfController>();
            var settingService = host.Resolve<ISettingService>();

            var model = Model(controller.Configure((string)null));
            Assert.Equal(2, model.ActiveStoreScopeConfiguration);
            // Each override flag is set when a store-2 value exists for its setting: the footer
            // has one and the header does not.
            Assert.True(model.Footer_OverrideForStore);
            Assert.False(model.Header_OverrideForStore);

            // Turning the header's override on saves it for store 2. Turning the footer's override
            // off deletes its store-2 row, as the next asserts show.
            model.Header = "<p>Store header</p>";
            model.Header_OverrideForStore = true;
            model.Footer_OverrideForStore = false;
            controller.Configure(model);

            Assert.Equal("<p>Store header</p>", settingService.LoadSetting<HtmlPdfSettings>(2).Header);
            Assert.Null(settingService.GetSetting("HtmlPdfSettings.Footer", 2));
            // The all-stores header (store 0) still holds the default template, so saving in a
            // store's scope leaves it untouched.
            Assert.Contains("{OrderId}", settingService.LoadSetting<HtmlPdfSettings>(0).Header);
        }

        [Fact]
        public void Configure_with_a_language_saves_the_templates_HtmlPdfService_prints_with_UseLanguage()
        {
            var host = PdfTests.StartWithoutLogo();
            host.SetSetting("HtmlPdfSettings.UseLanguage", true);
            var controller = host.Resolve<PdfController>();

            // Configure("2") opens the page for language 2. Saving from there stores these
            // templates for that language only.
            var model = Model(controller.Configure("2"));
            Assert.Equal("2", model.Language);
            model.Header = "<p>Rechnung {OrderId}</p>";
            model.Products = "<p>Artikel {ProductName}</p>";
            Assert.Equal("<p>Rechnung {OrderId}</p>", Model(controller.Configure(model)).Header);

            // Opening the page with no language shows the default header again, which still holds
            // its '{OrderId} ({OrderStatus})' tokens.
            Assert.Contains("{OrderId} ({OrderStatus})", Model(controller.Configure((string)null)).Header);
            // Printing with languageId 2 fills the language-2 header and product templates
            // ('Rechnung 1', 'Artikel Blue Shirt'), and the default 'Order ID' label is absent.
            var german = string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { host.Order(1) }, languageId: 2)));
            Assert.Contains("Rechnung 1", german);
            Assert.Contains("Artikel Blue Shirt", german);
            Assert.DoesNotContain("Order ID", german);
        }

        [Fact]
        public void InstallStringResources_restores_a_deleted_resource()
        {
            var host = TestHost.Start();
            // The row is removed under its lower-cased name. GetResource then falls back to
            // returning the key it was asked for.
            host.Database.LocaleStringResources.RemoveAll(r => r.ResourceName == "htmlpdfinvoice.orderid");
            Assert.Equal("HtmlPDFInvoice.OrderId", host.Resolve<ILocalizationService>().GetResource("HtmlPDFInvoice.OrderId", 1));

            // InstallStringResources must answer with the configuration view, and it puts the
            // missing text back.
            Model(host.Resolve<PdfController>().InstallStringResources());

            Assert.Equal("Order ID", host.Resolve<ILocalizationService>().GetResource("HtmlPDFInvoice.OrderId", 1));
        }

        [Fact]
        public void OrderList_widget_gives_the_list_button_or_the_orders_link()
        {
            var controller = TestHost.Start().Resolve<PdfController>();

            // The list zone passes no order, so OrderId stays 0. The edit zone passes order 5
            // through to the model.
            var list = Assert.IsType<PartialViewResult>(controller.OrderList("PdfPluginOrderList"));
            Assert.Equal(0, ((PdfOrderModel)list.Model).OrderId);
            var edit = Assert.IsType<PartialViewResult>(controller.OrderList("PdfPluginOrderEdit", 5));
            Assert.Equal(5, ((PdfOrderModel)edit.Model).OrderId);
            Assert.Equal("~/Plugins/Misc.PDF/Views/OrderList.cshtml", edit.ViewName);
        }

        [Fact]
        public void Print_selected_gives_the_invoices_then_the_packaging_slips()
        {
            var host = PdfTests.StartWithoutLogo();
            var controller = host.Resolve<PdfController>();

            // The ids arrive as one comma-separated string. The PDF must hold the invoices in the
            // order given (2 before 1), followed by the packaging slips.
            var file = Assert.IsType<FileContentResult>(controller.PrintPackagingSlipsInvoicesToPdf("2,1"));

            Assert.Equal("application/pdf", file.ContentType);
            var text = string.Join(" ", TestHost.Pages(file.FileContents));
            var invoice1 = text.IndexOf("Order ID: 1 (Processing)");
            var invoice2 = text.IndexOf("Order ID: 2 (Processing)");
            var slip = text.IndexOf("Tracking number: TRACK-0042");
            Assert.True(invoice2 >= 0 && invoice1 > invoice2 && slip > invoice1);

            // A list holding a non-numeric entry and an unknown id gives 400 instead of a file.
            Assert.Equal(400, Assert.IsType<HttpStatusCodeResult>(controller.PrintPackagingSlipsInvoicesToPdf("99,x")).StatusCode);
            // After restarting as the shopper customer, the same action answers 401 Unauthorized.
            host.Restart(host.Shopper);
            Assert.IsType<HttpUnauthorizedResult>(host.Resolve<PdfController>().PrintPackagingSlipsInvoicesToPdf("1"));
        }
    }
}
