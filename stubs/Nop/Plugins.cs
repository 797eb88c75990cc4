// nopCommerce 3.90 stand-in: Nop.Core.Plugins - plugins read from ~/Plugins/*/Description.txt, installed ones listed in ~/App_Data/InstalledPlugins.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nop.Core.Infrastructure;

namespace Nop.Core.Plugins
{
    public enum LoadPluginsMode
    {
        All = 0,
        InstalledOnly = 10,
        NotInstalledOnly = 20,
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        void Install();
        void Uninstall();
    }

    public interface IMiscPlugin : IPlugin
    {
        void GetConfigurationRoute(out string actionName, out string controllerName, out System.Web.Routing.RouteValueDictionary routeValues);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual void Install()
        {
            PluginManager.MarkPluginAsInstalled(PluginDescriptor.SystemName);
        }

        public virtual void Uninstall()
        {
            PluginManager.MarkPluginAsUninstalled(PluginDescriptor.SystemName);
        }
    }

    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Group { get; set; }
        public string Version { get; set; }
        public string SupportedVersions { get; set; }
        public string FileName { get; set; }
        public bool Installed { get; set; }
        public Type PluginType { get; set; }

        /// <summary>The plugin's instance, its constructor's arguments resolved by the engine</summary>
        public T Instance<T>() where T : class, IPlugin
        {
            // Unlike nopCommerce, which casts with as and returns null when the resolved plugin is
            // not a T, this cast throws InvalidCastException.
            var plugin = (T)EngineContext.Current.ResolveUnregistered(PluginType);
            plugin.PluginDescriptor = this;
            return plugin;
        }
    }

    public static class PluginManager
    {
        private static readonly object _lock = new object();

        public static string InstalledPluginsFilePath { get { return CommonHelper.MapPath("~/App_Data/InstalledPlugins.txt"); } }

        public static IList<PluginDescriptor> ReferencedPlugins { get; private set; } = new List<PluginDescriptor>();

        /// <summary>Reads every plugin's Description.txt and loads its assembly</summary>
        public static void Initialize()
        {
            lock (_lock)
            {
                var installed = GetInstalledSystemNames();
                var plugins = new List<PluginDescriptor>();
                var pluginsFolder = CommonHelper.MapPath("~/Plugins/");
                // SupportedVersions is read but never compared with the running version here, so
                // no plugin is set aside as incompatible, unlike nopCommerce, which skips plugins
                // that do not list its version.
                if (Directory.Exists(pluginsFolder))
                    foreach (var descriptionFile in Directory.GetFiles(pluginsFolder, "Description.txt", SearchOption.AllDirectories))
                    {
                        var descriptor = ParseDescription(File.ReadAllLines(descriptionFile));
                        descriptor.Installed = installed.Contains(descriptor.SystemName, StringComparer.OrdinalIgnoreCase);
                        var assembly = LoadAssembly(Path.Combine(Path.GetDirectoryName(descriptionFile), descriptor.FileName));
                        // With no concrete IPlugin class in the assembly, First throws and stops
                        // the whole load; nopCommerce leaves PluginType null instead.
                        descriptor.PluginType = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
                        plugins.Add(descriptor);
                    }
                ReferencedPlugins = plugins;
            }
        }

        private static Assembly LoadAssembly(string path)
        {
            var name = AssemblyName.GetAssemblyName(path);
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
            if (loaded != null)
                return loaded;
            try { return Assembly.Load(name); }
            catch (FileNotFoundException) { return Assembly.LoadFrom(path); }
        }

        private static PluginDescriptor ParseDescription(IEnumerable<string> lines)
        {
            var values = lines.Where(l => l.Contains(":"))
                .ToDictionary(l => l.Substring(0, l.IndexOf(':')).Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
            Func<string, string> value = key => values.ContainsKey(key) ? values[key] : null;
            return new PluginDescriptor
            {
                SystemName = value("SystemName"),
                FriendlyName = value("FriendlyName"),
                Group = value("Group"),
                Version = value("Version"),
                SupportedVersions = value("SupportedVersions"),
                FileName = value("FileName"),
            };
        }

        public static IList<string> GetInstalledSystemNames()
        {
            var path = InstalledPluginsFilePath;
            return File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToList() : new List<string>();
        }

        public static void MarkPluginAsInstalled(string systemName)
        {
            // A null or empty system name is not rejected here, unlike nopCommerce, which throws
            // ArgumentNullException.
            var installed = GetInstalledSystemNames();
            if (!installed.Contains(systemName, StringComparer.OrdinalIgnoreCase))
                installed.Add(systemName);
            SaveInstalledSystemNames(installed);
        }

        public static void MarkPluginAsUninstalled(string systemName)
        {
            SaveInstalledSystemNames(GetInstalledSystemNames().Where(n => !n.Equals(systemName, StringComparison.OrdinalIgnoreCase)).ToList());
        }

        private static void SaveInstalledSystemNames(IList<string> systemNames)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(InstalledPluginsFilePath));
            File.WriteAllLines(InstalledPluginsFilePath, systemNames);
            foreach (var plugin in ReferencedPlugins)
                plugin.Installed = systemNames.Contains(plugin.SystemName, StringComparer.OrdinalIgnoreCase);
        }
    }

    public class PluginFinder
    {
        private IList<PluginDescriptor> _plugins;

        public PluginFinder()
        {
            ReloadPlugins();
        }

        public void ReloadPlugins()
        {
            var installed = PluginManager.GetInstalledSystemNames();
            _plugins = PluginManager.ReferencedPlugins;
            foreach (var plugin in _plugins)
                plugin.Installed = installed.Contains(plugin.SystemName, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<PluginDescriptor> GetPluginDescriptors(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
        {
            return _plugins.Where(p => loadMode == LoadPluginsMode.All
                || (loadMode == LoadPluginsMode.InstalledOnly) == p.Installed);
        }

        public PluginDescriptor GetPluginDescriptorBySystemName(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
        {
            return GetPluginDescriptors(loadMode).FirstOrDefault(p => p.SystemName.Equals(systemName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
