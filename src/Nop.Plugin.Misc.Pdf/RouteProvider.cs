using System.Web.Mvc;
using System.Web.Routing;
using Nop.Web.Framework.Mvc.Routes;

namespace Nop.Plugin.Misc.Pdf
{
    /// <summary>
    /// Admin routes of the plugin. The "area" data token set to "admin" makes both resolve as
    /// Admin-area requests even though the first URL has no Admin prefix.
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        public void RegisterRoutes(RouteCollection routes)
        {
            // Lets the locale strings of PdfPlugin.InstallStringResources be written again without
            // reinstalling the plugin.
            routes.MapRoute("Nop.Plugin.Misc.Pdf.InstallStringResources",
                 "Pdf/InstallStringResources",
                 new {controller = "Pdf", action = "InstallStringResources"},
                 new[] { "Nop.Plugin.Misc.Pdf.Controllers" }
            ).DataTokens.Add("area", "admin");
            //PDF printing of packaging slips and invoices - please note that these routes cannot be modified
            //If the route path is modified than most likely "select all" check box won't be working
            routes.MapRoute("Nop.Plugin.Misc.Pdf.PrintPackagingSlipsInvoicesToPdf",
                 "Admin/Plugins/Pdf/Admin/PrintPackagingSlipsInvoicesToPdf/{selectedIds}",
                 new {controller = "Pdf", action = "PrintPackagingSlipsInvoicesToPdf", selectedIds = UrlParameter.Optional },
                 new[] { "Nop.Plugin.Misc.Pdf.Controllers" }
            ).DataTokens.Add("area", "admin");
        }

        /// <summary>
        /// nopCommerce registers route providers with a higher priority first, so these routes come
        /// before providers left at 0.
        /// </summary>
        public int Priority
        {
            get
            {
                return 1;
            }
        }
    }
}
