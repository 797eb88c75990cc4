// nopCommerce 3.90 stand-in: Nop.Core - helpers, contexts, the engine (an Autofac container) and the in-memory data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Autofac;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Core.Plugins;

namespace Nop.Core
{
    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public static class CommonHelper
    {
        /// <summary>Maps a virtual path ("~/App_Data/...") to a physical path under the application's root folder</summary>
        public static string MapPath(string path)
        {
            // This stub always combines the path with the application's base directory;
            // nopCommerce uses the hosting environment's MapPath when hosted and this mapping only
            // otherwise.
            path = path.Replace("~/", "").TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        public static object To(object value, Type destinationType)
        {
            if (value == null || destinationType.IsInstanceOfType(value))
                return value;
            return System.ComponentModel.TypeDescriptor.GetConverter(destinationType).ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value);
        }
    }

    public interface IWorkContext
    {
        Customer CurrentCustomer { get; set; }
        Language WorkingLanguage { get; set; }
    }

    public interface IStoreContext
    {
        Store CurrentStore { get; }
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings { }

    public class NopConfig { }
}

namespace Nop.Core.Data
{
    /// <summary>The stand-in's database: the host fills it (the example from its data file, the tests by hand)</summary>
    public class MemoryDatabase
    {
        public List<Setting> Settings { get; set; } = new List<Setting>();
        public List<LocaleStringResource> LocaleStringResources { get; set; } = new List<LocaleStringResource>();
        public List<LocalizedProperty> LocalizedProperties { get; set; } = new List<LocalizedProperty>();
        public List<Language> Languages { get; set; } = new List<Language>();
        public List<Currency> Currencies { get; set; } = new List<Currency>();
        public List<Store> Stores { get; set; } = new List<Store>();
        public List<Customer> Customers { get; set; } = new List<Customer>();
        public List<GenericAttribute> GenericAttributes { get; set; } = new List<GenericAttribute>();
        public List<CustomerAttribute> CustomerAttributes { get; set; } = new List<CustomerAttribute>();
        public List<Vendor> Vendors { get; set; } = new List<Vendor>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<MeasureWeight> MeasureWeights { get; set; } = new List<MeasureWeight>();
        public List<MeasureDimension> MeasureDimensions { get; set; } = new List<MeasureDimension>();
    }
}

namespace Nop.Core.Infrastructure
{
    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType<T>();
    }

    public class AppDomainTypeFinder : ITypeFinder
    {
        public IEnumerable<Type> FindClassesOfType<T>()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
                    yield return type;
            }
        }
    }

    public interface IEngine
    {
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        object ResolveUnregistered(Type type);
    }

    /// <summary>The engine: an Autofac container built from every IDependencyRegistrar, in their Order</summary>
    public class NopEngine : IEngine
    {
        private const string RequestScopeKey = "nop.request.scope";

        public IContainer Container { get; private set; }

        public void Initialize(Data.MemoryDatabase database)
        {
            PluginManager.Initialize();
            var typeFinder = new AppDomainTypeFinder();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(database);
            builder.RegisterInstance(typeFinder).As<ITypeFinder>();
            foreach (var registrar in typeFinder.FindClassesOfType<IDependencyRegistrar>()
                .Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)).OrderBy(r => r.Order))
                registrar.Register(builder, typeFinder, new NopConfig());
            Container = builder.Build();
        }

        /// <summary>The scope of the current web request (ended by the host), else the container</summary>
        public ILifetimeScope Scope()
        {
            var context = HttpContext.Current;
            // Outside a request this stub returns the root container itself, so services resolved
            // there live as long as the container; nopCommerce begins a new lifetime scope
            // instead.
            if (context == null)
                return Container;
            var scope = context.Items[RequestScopeKey] as ILifetimeScope;
            if (scope == null)
                context.Items[RequestScopeKey] = scope = Container.BeginLifetimeScope();
            return scope;
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            return Scope().Resolve(type);
        }

        public object ResolveUnregistered(Type type)
        {
            // This stub always takes the constructor with the most parameters and fails if any of
            // them cannot be resolved; nopCommerce tries the constructors in turn and uses the
            // first whose parameters all resolve.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }

    public static class EngineContext
    {
        public static IEngine Current { get; private set; }

        /// <summary>Builds the engine over the host's data; called again after a plugin is installed or uninstalled, as nopCommerce restarts</summary>
        public static NopEngine Initialize(Data.MemoryDatabase database)
        {
            var engine = new NopEngine();
            engine.Initialize(database);
            Current = engine;
            return engine;
        }
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    public interface IDependencyRegistrar
    {
        void Register(ContainerBuilder builder, Infrastructure.ITypeFinder typeFinder, NopConfig config);

        int Order { get; }
    }
}
