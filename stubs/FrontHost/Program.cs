// Stand-in for the POS front host program: loads the plug-in assembly named on the command line,
// finds its class for the host and asks the licence stand-in for its module, which always refuses.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace FrontHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: mono FrontHost.exe <path to the plug-in assembly>");
                return 2;
            }

            var entryType = FindEntryType(Assembly.LoadFrom(Path.GetFullPath(args[0])));
            var moduleId = entryType.GetCustomAttribute<PluginLicenseModuleIdAttribute>()?.ModuleId ?? 0;
            if (!LicenseServer.IsLicensed(moduleId))
            {
                Console.WriteLine($"Module {moduleId} has no licence: plug-in {entryType.FullName} is not started.");
                return 1;
            }

            using (var host = new PluginHost(Environment.MachineName))
            {
                host.Load(entryType);
                Console.WriteLine("Plug-in started; press Enter to unload it.");
                Console.ReadLine();
            }

            return 0;
        }

        /// <summary>The plug-in's class for the host; types that can't load here (WPF under Mono) are passed over.</summary>
        public static Type FindEntryType(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            return types.First(type => type != null && !type.IsAbstract && typeof(IFrontPluginEntry).IsAssignableFrom(type));
        }
    }

    /// <summary>Stand-in for the host's licence server: it refuses every module.</summary>
    internal static class LicenseServer
    {
        public static bool IsLicensed(int moduleId) => false;
    }
}
