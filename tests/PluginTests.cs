/*
 * Checks the plugin class and its route provider. Installing saves default HtmlPdfSettings and
 * string resources in each language, and the host's IPdfService resolves to HtmlPdfService only
 * while the plugin is installed. The admin site map gets one vendor node, and the widget zones and
 * the configuration route lead to PdfController. Authenticate admits admins and managers but not
 * shoppers. Route matching runs against a small HttpContextBase whose request reports only an
 * app-relative path.
 */
using System.Web;
using System.Web.Routing;
using Nop.Core;
using Nop.Core.Plugins;
using Nop.Plugin.Misc.Pdf.Services;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using SiteMapNode = Nop.Web.Framework.Menu.SiteMapNode;
using Xunit;

namespace Nop.Plugin.Misc.Pdf.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Install_saves_the_default_settings_and_the_resources_in_every_language()
        {
            var host = TestHost.Start();

            var settings = host.Resolve<ISettingService>().LoadSetting<HtmlPdfSettings>();
            Assert.Contains("{OrderId}", settings.Header);
            Assert.Contains("{Products}", settings.Description);
            Assert.Contains("{ShipmentTrackingNumber}", settings.Shipment_Header);
            // Defaults: invoice margin 10, one slip copy and the QR barcode format.
            Assert.Equal(10, settings.InvoiceMarginLeft);
            Assert.Equal(1, settings.SlipPrintCopy);
            Assert.Equal((int)ZXing.BarcodeFormat.QR_CODE, settings.BarCodeFormat);
            var localization = host.Resolve<ILocalizationService>();
            Assert.Equal("Order ID", localization.GetResource("HtmlPDFInvoice.OrderId", 1));
            // Language 2 holds the same English text, so the resources are written into every
            // language, not just one.
            Assert.Equal("Page {0} of", localization.GetResource("Plugins.Misc.Pdf.PagingText", 2));
            Assert.Equal("Packaging slip footer (max 2000 characters)", localization.GetResource("Plugins.Misc.Pdf.ShipmentFooter.hint", 1));
            Assert.True(new PluginFinder().GetPluginDescriptorBySystemName("Misc.PDF").Installed);
        }

        [Fact]
        public void The_plugin_replaces_the_hosts_pdf_service_only_while_installed()
        {
            // install: false starts the host with the plugin present but not installed, so the
            // host's own PdfService answers for IPdfService.
            var host = TestHost.Start(install: false);
            Assert.IsType<PdfService>(host.Resolve<IPdfService>());

            host.Plugin.Install();
            // After Install, a Restart is needed before HtmlPdfService is resolved.
            host.Restart();
            Assert.IsType<HtmlPdfService>(host.Resolve<IPdfService>());

            host.Plugin.Uninstall();
            // Uninstall plus Restart drops the descriptor from the installed plugins and brings
            // back the host's service.
            host.Restart();
            Assert.Null(new PluginFinder().GetPluginDescriptorBySystemName("Misc.PDF", LoadPluginsMode.InstalledOnly));
            Assert.IsType<PdfService>(host.Resolve<IPdfService>());
        }

        [Fact]
        public void ManageSiteMap_adds_the_configuration_under_one_vendor_node()
        {
            var host = TestHost.Start();
            var root = new SiteMapNode();

            // It is called twice so the second call shows the Vendor node is found and reused
            // rather than added again.
            host.Plugin.ManageSiteMap(root);
            host.Plugin.ManageSiteMap(root);

            var vendor = Assert.Single(root.ChildNodes);
            Assert.Equal("Vendor", vendor.Title);
            // Only what the asserts fix: two children, the first titled 'Pdf plugin' with a single
            // Configuration child that leads to Pdf/Configure.
            Assert.Equal(2, vendor.ChildNodes.Count);
            Assert.Equal("Pdf plugin", vendor.ChildNodes[0].Title);
            var configuration = Assert.Single(vendor.ChildNodes[0].ChildNodes);
            Assert.Equal("Configuration", configuration.Title);
            Assert.Equal("Pdf", configuration.ControllerName);
            Assert.Equal("Configure", configuration.ActionName);
        }

        [Fact]
        public void Widget_zones_and_configuration_route_lead_to_the_controller()
        {
            var plugin = TestHost.Start().Plugin;
            string action, controller;
            RouteValueDictionary values;

            Assert.Equal(new[] { "PdfPluginOrderList", "PdfPluginOrderEdit" }, plugin.GetWidgetZones());
            // The display route passes the zone name on as the widgetZone route value.
            plugin.GetDisplayWidgetRoute("PdfPluginOrderEdit", out action, out controller, out values);
            Assert.Equal("Pdf/OrderList", controller + "/" + action);
            Assert.Equal("PdfPluginOrderEdit", values["widgetZone"]);
            plugin.GetConfigurationRoute(out action, out controller, out values);
            // The configuration route opens ConfigureMenu, not Configure.
            Assert.Equal("Pdf/ConfigureMenu", controller + "/" + action);
        }

        [Theory]
        [InlineData("~/Pdf/InstallStringResources", "InstallStringResources", null)]
        [InlineData("~/Admin/Plugins/Pdf/Admin/PrintPackagingSlipsInvoicesToPdf/1,2", "PrintPackagingSlipsInvoicesToPdf", "1,2")]
        public void RouteProvider_routes_match_their_urls(string url, string action, string selectedIds)
        {
            var routes = new RouteCollection();
            new RouteProvider().RegisterRoutes(routes);

            // GetRouteData tries the registered routes in turn and returns the first one that
            // matches the request's path.
            var route = routes.GetRouteData(new Context(url));

            Assert.Equal("Pdf", route.Values["controller"]);
            Assert.Equal(action, route.Values["action"]);
            Assert.Equal(selectedIds, route.Values["selectedIds"] as string);
        }

        [Fact]
        public void Authenticate_lets_in_admins_and_ManagePlugins_only()
        {
            var host = TestHost.Start();
            Assert.True(host.Plugin.Authenticate());

            // Restart switches the current customer, here to the manager and then to the shopper.
            host.Restart(host.Manager);
            Assert.True(host.Plugin.Authenticate());

            host.Restart(host.Shopper);
            Assert.False(host.Plugin.Authenticate());
        }

        /// <summary>
        /// Route matching reads only Request, so this context overrides that and nothing else.
        /// </summary>
        private class Context : HttpContextBase
        {
            private readonly HttpRequestBase _request;

            public Context(string url)
            {
                _request = new Request(url);
            }

            public override HttpRequestBase Request
            {
                get { return _request; }
            }
        }

        /// <summary>
        /// Routes read the app-relative path and PathInfo. An empty PathInfo leaves the whole URL
        /// in the path.
        /// </summary>
        private class Request : HttpRequestBase
        {
            private readonly string _url;

            public Request(string url)
            {
                _url = url;
            }

            public override string AppRelativeCurrentExecutionFilePath
            {
                get { return _url; }
            }

            public override string PathInfo
            {
                get { return ""; }
            }
        }
    }
}
