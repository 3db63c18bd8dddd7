/*
 * Reports the running assembly's display version and whether the process holds an administrator
 * token; PathProvider uses the admin check to pick the log file name.
 */
using System;
using System.Reflection;
using System.Security.Principal;

namespace SelveVan.Fe2.Desktop.Utilities;

internal static class AppInfoProvider
{
    public static string GetVersion()
    {
        var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version();
        var informationalVersionAttribute = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>();

        return (informationalVersionAttribute?.InformationalVersion
                ?? $"{assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}")
            .Split('+')[0];
    }

    public static bool IsRunningAsAdmin()
    {
        WindowsIdentity identity = WindowsIdentity.GetCurrent();
        WindowsPrincipal principal = new WindowsPrincipal(identity);
        // Under UAC an administrator running unelevated gets false, because only the elevated
        // token carries the Administrators role.
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }
}
