/*
 * Logs the running OS version. Returns true when the major number is below 6, or is 6 and the
 * minor number is below 2; PurchaseService then polls instead of opening a socket. Example: 6.1
 * gives true, and 6.2 and 10.0 give false.
 */
using System.Runtime.CompilerServices;
using Serilog;

namespace Plugin.App.Extensions
{
    public static class EnvironmentExtension
    {
        public static bool IsLegacyOsVersion(ILogger logger)
        {
          var version = System.Environment.OSVersion.Version;
          logger.Information("[OS version] minor: {minor}, major: {major}", version.Minor, version.Major);
          return version.Major < 6 || (version.Major == 6 && version.Minor < 2);
        }
    }
}
