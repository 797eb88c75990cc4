// nopCommerce 3.90 stand-in: Nop.Web.Framework - the contexts, MVC helpers, admin menu and the registration of the stand-in's services.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Nop.Web.Framework
{
    /// <summary>The current customer is set by the host for each request; the working language is the first published one unless set</summary>
    public class WorkContext : IWorkContext
    {
        private readonly ILanguageService _languageService;
        private Language _workingLanguage;

        public WorkContext(ILanguageService languageService)
        {
            this._languageService = languageService;
        }

        /// <summary>
        /// Stays null until the host sets it; the nopCommerce work context finds the customer
        /// itself from the request's cookie or authentication.
        /// </summary>
        public Customer CurrentCustomer { get; set; }

        public Language WorkingLanguage
        {
            // Falls back to the first language GetAllLanguages returns, and the setter only keeps
            // the value in this object; the nopCommerce work context reads the language from the
            // customer's saved attribute and saves a set value there.
            get { return _workingLanguage ?? _languageService.GetAllLanguages().FirstOrDefault(); }
            set { _workingLanguage = value; }
        }
    }

    /// <summary>The current store is the first one</summary>
    public class StoreContext : IStoreContext
    {
        private readonly IStoreService _storeService;

        public StoreContext(IStoreService storeService)
        {
            this._storeService = storeService;
        }

        public Store CurrentStore
        {
            // Always the first store, where nopCommerce picks the store whose hosts match the
            // request and only falls back to the first.
            get { return _storeService.GetAllStores().FirstOrDefault(); }
        }
    }

    /// <summary>The store's location is the current store's URL</summary>
    public class WebHelper : IWebHelper
    {
        private readonly IStoreContext _storeContext;

        public WebHelper(IStoreContext storeContext)
        {
            this._storeContext = storeContext;
        }

        public string GetStoreLocation(bool? useSsl = null)
        {
            // useSsl is ignored and nothing is taken from the request; nopCommerce builds the
            // location from the request's host, the SSL setting and the application path.
            var url = _storeContext.CurrentStore.Url ?? "";
            return url.EndsWith("/") ? url : url + "/";
        }
    }

    /// <summary>A display name read from the string resources</summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; set; }

        public override string DisplayName
        {
            get { return EngineContext.Current.Resolve<ILocalizationService>().GetResource(ResourceKey); }
        }
    }

    /// <summary>Registers the stand-in's services, the settings classes (loaded for the current store) and the controllers</summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            var services = typeof(DependencyRegistrar).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract
                && (t.Namespace.StartsWith("Nop.Services.") || t.Namespace == "Nop.Web.Framework") && t.GetInterfaces().Any(i => i.Namespace.StartsWith("Nop.")));
            foreach (var type in services.Where(t => !typeof(IDependencyRegistrar).IsAssignableFrom(t)))
                builder.RegisterType(type).AsImplementedInterfaces().InstancePerLifetimeScope();
            var registerSetting = typeof(DependencyRegistrar).GetMethod("RegisterSetting", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var type in typeFinder.FindClassesOfType<ISettings>())
                registerSetting.MakeGenericMethod(type).Invoke(null, new object[] { builder });
            foreach (var type in typeFinder.FindClassesOfType<IController>())
                builder.RegisterType(type).InstancePerLifetimeScope();
        }

        private static void RegisterSetting<T>(ContainerBuilder builder) where T : ISettings, new()
        {
            builder.Register(c => c.Resolve<ISettingService>().LoadSetting<T>(c.Resolve<IStoreContext>().CurrentStore.Id)).InstancePerLifetimeScope();
        }

        public int Order
        {
            get { return 0; }
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class BaseNopModel { }
}

namespace Nop.Web.Framework.Mvc.Routes
{
    public interface IRouteProvider
    {
        void RegisterRoutes(RouteCollection routes);

        int Priority { get; }
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public SiteMapNode()
        {
            ChildNodes = new List<SiteMapNode>();
        }

        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public RouteValueDictionary RouteValues { get; set; }
        public string Url { get; set; }
        public IList<SiteMapNode> ChildNodes { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; }
    }

    public interface IAdminMenuPlugin : Nop.Core.Plugins.IPlugin
    {
        void ManageSiteMap(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePluginController : Controller { }

    public static class ControllerExtensions
    {
        /// <summary>The store the admin configures: 0 (all stores) with one store, else the store kept in the admin's generic attribute</summary>
        public static int GetActiveStoreScopeConfiguration(this Controller controller, IStoreService storeService, IWorkContext workContext)
        {
            if (storeService.GetAllStores().Count < 2)
                return 0;
            var storeId = workContext.CurrentCustomer.GetAttribute<int>(SystemCustomerAttributeNames.AdminAreaStoreScopeConfiguration);
            return storeService.GetStoreById(storeId) != null ? storeId : 0;
        }
    }
}
