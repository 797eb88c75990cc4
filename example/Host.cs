// The host's start-up, as nopCommerce 3.90 does it: the data, the engine (Autofac), MVC's resolver, the routes, the request scope.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using Autofac;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Cms;
using Nop.Web.Framework.Mvc.Routes;

namespace Example
{
    public class MvcApplication : HttpApplication
    {
        /// <summary>
        /// Serializes the comparison with _savedState and the file write, since EndRequest can run
        /// for concurrent requests.
        /// </summary>
        private static readonly object StateLock = new object();
        /// <summary>
        /// The state text last read from or written to the state file; null when none existed at
        /// start, so the first request to finish always writes one.
        /// </summary>
        private static string _savedState;

        /// <summary>The shop's database: App_Data/store.json, then the state kept in App_Data/store.state.json</summary>
        public static MemoryDatabase Database { get; private set; }

        private static string StatePath { get { return CommonHelper.MapPath("~/App_Data/store.state.json"); } }

        protected void Application_Start()
        {
            Directory.CreateDirectory(CommonHelper.MapPath("~/content/images/thumbs/"));
            var db = JsonConvert.DeserializeObject<MemoryDatabase>(File.ReadAllText(CommonHelper.MapPath("~/App_Data/store.json")));
            foreach (var order in db.Orders)
            {
                // The data file holds only ids, so each order's Customer and each item's Product
                // are linked by id here; an id with no match makes First throw and stops the
                // start-up.
                order.Customer = db.Customers.First(c => c.Id == order.CustomerId);
                order.OrderItems.ForEach(item => item.Product = db.Products.First(p => p.Id == item.ProductId));
                // Shipments are nested in their order, so their back-reference and OrderId are
                // taken from it.
                order.Shipments.ForEach(shipment => { shipment.Order = order; shipment.OrderId = order.Id; });
            }
            if (File.Exists(StatePath))
                JsonConvert.PopulateObject(_savedState = File.ReadAllText(StatePath), db,
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            Database = db;
            // The resolver looks up EngineContext.Current on each call, so setting it once is
            // enough though Restart replaces the engine.
            DependencyResolver.SetResolver(new EngineDependencyResolver());
            Restart();
        }

        /// <summary>Builds the engine and the routes again, as nopCommerce restarts after a plugin is installed or uninstalled</summary>
        public static void Restart()
        {
            EngineContext.Initialize(Database);
            var routes = RouteTable.Routes;
            // The write lock keeps requests from matching routes while the table is emptied and
            // refilled.
            using (routes.GetWriteLock())
            {
                routes.Clear();
                var installed = PluginManager.ReferencedPlugins.Where(p => p.Installed).Select(p => p.PluginType.Assembly).ToList();
                var plugins = PluginManager.ReferencedPlugins.Select(p => p.PluginType.Assembly).ToList();
                // Providers in a plugin's assembly count only while that plugin is installed;
                // providers outside plugin assemblies always do. Higher Priority registers first,
                // and the first matching route wins.
                foreach (var provider in new AppDomainTypeFinder().FindClassesOfType<IRouteProvider>()
                    .Where(t => !plugins.Contains(t.Assembly) || installed.Contains(t.Assembly))
                    .Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(p => p.Priority))
                    provider.RegisterRoutes(routes);
                // Matches /Order/5, /PdfInvoice/5 and /PackagingSlip/5 on HomeController; the
                // constraint keeps it from taking other two-segment URLs such as Pdf/Configure,
                // which would otherwise read as action Pdf.
                routes.MapRoute("Host", "{action}/{id}", new { controller = "Home" }, new { action = "Order|PdfInvoice|PackagingSlip" });
                routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            }
        }

        /// <summary>The installed plugins of a kind</summary>
        public static IEnumerable<T> Plugins<T>() where T : class, IPlugin
        {
            // The Instance calls are deferred and run again on each enumeration of the result.
            return new PluginFinder().GetPluginDescriptors(LoadPluginsMode.InstalledOnly)
                .Where(d => typeof(T).IsAssignableFrom(d.PluginType)).Select(d => d.Instance<T>());
        }

        protected void Application_BeginRequest()
        {
            // Every request acts as the first customer with an active Administrators role; with
            // none, First throws and the request fails.
            EngineContext.Current.Resolve<IWorkContext>().CurrentCustomer = Database.Customers.First(c => c.IsAdmin());
        }

        protected void Application_EndRequest()
        {
            lock (StateLock)
            {
                // Only these three lists persist; their member names become the JSON keys,
                // matching the MemoryDatabase properties PopulateObject fills at start.
                var state = JsonConvert.SerializeObject(new { Database.Settings, Database.LocaleStringResources, Database.GenericAttributes }, Formatting.Indented);
                if (state != _savedState)
                    File.WriteAllText(StatePath, _savedState = state);
            }
            // The key under which NopEngine.Scope stores the request's lifetime scope; disposing
            // it ends the services resolved for this request.
            var scope = Context.Items["nop.request.scope"] as IDisposable;
            if (scope != null)
                scope.Dispose();
        }
    }

    /// <summary>MVC's resolver over the current engine's request scope: a rebuilt engine takes effect at once</summary>
    public class EngineDependencyResolver : IDependencyResolver
    {
        private static ILifetimeScope Scope { get { return ((NopEngine)EngineContext.Current).Scope(); } }

        public object GetService(Type serviceType)
        {
            // ResolveOptional gives null for unregistered types, which MVC needs in order to fall
            // back to its own defaults.
            return Scope.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            // Autofac resolves IEnumerable of a service as all its registrations, empty when there
            // are none.
            return (IEnumerable<object>)Scope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
        }
    }

    public static class WidgetExtensions
    {
        /// <summary>Renders a widget zone: the display route of each installed widget plugin that has the zone</summary>
        public static void RenderWidgetZone(this HtmlHelper html, string widgetZone, object additionalData = null)
        {
            // Widgets render in the order Plugins yields them; a zone that no widget lists renders
            // nothing.
            foreach (var widget in MvcApplication.Plugins<IWidgetPlugin>().Where(w => w.GetWidgetZones().Contains(widgetZone)))
            {
                string actionName, controllerName;
                RouteValueDictionary routeValues;
                widget.GetDisplayWidgetRoute(widgetZone, out actionName, out controllerName, out routeValues);
                // Passed as a route value so the target action can bind it by name, as
                // PdfController.OrderList binds additionalData.
                routeValues["additionalData"] = additionalData;
                html.RenderAction(actionName, controllerName, routeValues);
            }
        }
    }
}
