/*
 * Registers HtmlPdfService as the IPdfService implementation, one instance per lifetime scope, but
 * only when the plugin with system name Misc.PDF is found among installed plugins.
 */
using Autofac;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Core.Plugins;
using Nop.Plugin.Misc.Pdf.Services;
using Nop.Services.Common;
using System;

namespace Nop.Plugin.Misc.Pdf
{
    public class DependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="builder">Container builder</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="config">Config</param>
        public virtual void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            var finder = new PluginFinder();
            // The finder is built here, while the container is still being configured, and
            // reloaded so the installed-only lookup below works on current plugin descriptors.
            finder.ReloadPlugins();

            var pluginDescriptor = finder.GetPluginDescriptorBySystemName("Misc.PDF", LoadPluginsMode.InstalledOnly);

            //if plugin installed
            if (pluginDescriptor != null)
            {
                //register plugin service
                builder.RegisterType<HtmlPdfService>().As<IPdfService>().InstancePerLifetimeScope();
            }
        }

        public int Order
        {
            // Autofac resolves the last registration made for a service, so where this value
            // places the registrar among others decides whether its IPdfService overrides another.
            get { return 1000; }
        }
    }
}
