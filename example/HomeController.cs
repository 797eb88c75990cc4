// The host's admin pages: the plugin list row, the admin menu, the store scope, the orders and their PDF documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;
using System.Web.Routing;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Plugins;
using Nop.Services.Common;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Web.Framework.Menu;

namespace Example
{
    /// <summary>
    /// The data the Index view needs: the plugin's descriptor, a configure link only when the
    /// plugin is installed and offers one, the type name of the IPdfService in use, the admin menu
    /// filled by installed menu plugins, the saved store scope and the database.
    /// </summary>
    public class IndexModel
    {
        public PluginDescriptor Plugin { get; set; }
        public string ConfigureUrl { get; set; }
        public string PdfService { get; set; }
        public SiteMapNode Menu { get; set; }
        public int StoreScope { get; set; }
        public MemoryDatabase Database { get; set; }
    }

    public class HomeController : Controller
    {
        private readonly MemoryDatabase _database;
        private readonly IWorkContext _workContext;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IOrderService _orderService;
        private readonly IShipmentService _shipmentService;
        private readonly IPdfService _pdfService;

        public HomeController(MemoryDatabase database, IWorkContext workContext, IGenericAttributeService genericAttributeService,
            IOrderService orderService, IShipmentService shipmentService, IPdfService pdfService)
        {
            _database = database;
            _workContext = workContext;
            _genericAttributeService = genericAttributeService;
            _orderService = orderService;
            _shipmentService = shipmentService;
            _pdfService = pdfService;
        }

        /// <summary>
        /// Looked up again on every read rather than cached, so Index after Install or Uninstall
        /// sees the descriptor as the plugin finder now reports it.
        /// </summary>
        private static PluginDescriptor Descriptor
        {
            get { return new PluginFinder().GetPluginDescriptorBySystemName("Misc.PDF", LoadPluginsMode.All); }
        }

        public ActionResult Index()
        {
            var model = new IndexModel { Plugin = Descriptor, PdfService = _pdfService.GetType().FullName, Menu = new SiteMapNode(), Database = _database };
            // Reads back the value the StoreScope action saves for the current customer under the
            // same attribute key.
            model.StoreScope = _workContext.CurrentCustomer.GetAttribute<int>(SystemCustomerAttributeNames.AdminAreaStoreScopeConfiguration);
            // A plugin that is not installed, or whose instance is not an IMiscPlugin, leaves
            // ConfigureUrl null.
            var plugin = model.Plugin.Installed ? model.Plugin.Instance<IPlugin>() as IMiscPlugin : null;
            if (plugin != null)
            {
                string actionName, controllerName;
                RouteValueDictionary routeValues;
                plugin.GetConfigurationRoute(out actionName, out controllerName, out routeValues);
                // Left in, the Namespaces entry would be appended by Url.Action to the link as a
                // query-string value.
                routeValues.Remove("Namespaces");
                model.ConfigureUrl = Url.Action(actionName, controllerName, routeValues);
            }
            foreach (var menuPlugin in MvcApplication.Plugins<IAdminMenuPlugin>())
                menuPlugin.ManageSiteMap(model.Menu);
            return View(model);
        }

        [HttpPost]
        public ActionResult Install()
        {
            // Restart rebuilds the engine and the route table, so the plugin's route providers are
            // registered before the redirect; Uninstall relies on the same step to drop them.
            Descriptor.Instance<IPlugin>().Install();
            MvcApplication.Restart();
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult Uninstall()
        {
            Descriptor.Instance<IPlugin>().Uninstall();
            MvcApplication.Restart();
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult StoreScope(int storeId)
        {
            // Kept as a generic attribute of the current customer, so the scope outlasts the
            // request and Index shows it after the redirect.
            _genericAttributeService.SaveAttribute(_workContext.CurrentCustomer, SystemCustomerAttributeNames.AdminAreaStoreScopeConfiguration, storeId);
            return RedirectToAction("Index");
        }

        public ActionResult Order(int id)
        {
            var order = _orderService.GetOrderById(id);
            // The cast gives the conditional a common type, as HttpNotFoundResult and ViewResult
            // share none but ActionResult; a missing order is a 404, not a view with a null model.
            return order == null ? (ActionResult)HttpNotFound() : View(order);
        }

        /// <summary>The host's "PDF invoice"; languageId and vendorId as nopCommerce passes them (0: the customer's language, all vendors)</summary>
        public ActionResult PdfInvoice(int id, int languageId = 0, int vendorId = 0)
        {
            // One order in a one-item list, e.g. /PdfInvoice/7 downloads order_7.pdf.
            var order = _orderService.GetOrderById(id);
            return order == null ? (ActionResult)HttpNotFound()
                : Pdf(stream => _pdfService.PrintOrdersToPdf(stream, new List<Order> { order }, languageId, vendorId), string.Format("order_{0}.pdf", id));
        }

        /// <summary>The host's "Packaging slip" of one shipment</summary>
        public ActionResult PackagingSlip(int id, int languageId = 0)
        {
            var shipment = _shipmentService.GetShipmentById(id);
            return shipment == null ? (ActionResult)HttpNotFound()
                : Pdf(stream => _pdfService.PrintPackagingSlipsToPdf(stream, new[] { shipment }, languageId), string.Format("packagingslip_{0}.pdf", id));
        }

        /// <summary>
        /// Runs the print callback into a memory buffer and sends the bytes as a download named
        /// fileName; a NotSupportedException from the service becomes a plain-text page with its
        /// message, any other exception goes to the caller.
        /// </summary>
        private ActionResult Pdf(Action<Stream> print, string fileName)
        {
            using (var stream = new MemoryStream())
            {
                try
                {
                    print(stream);
                }
                catch (NotSupportedException e)
                {
                    return Content(e.Message);
                }
                // ToArray copies the whole buffer whatever the stream's position, even after the
                // callback closed the stream, so the callback need neither rewind nor keep it
                // open.
                return File(stream.ToArray(), "application/pdf", fileName);
            }
        }
    }
}
