/*
 * Builds the machine-wide data folder under the common application data directory, and the log
 * folder and log file name beneath it.
 */
using System;
using System.IO;

namespace SelveVan.Fe2.Desktop.Utilities;

internal static class PathProvider
{
    public static string GetAppDataPath()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "SelveVan.Fe2.Desktop"
        );
    }

    public static string GetLogPath()
    {
        return Path.Combine(GetAppDataPath(), "log");
    }

    public static string GetLogFilePath()
    {
        // All elevated runs share "log-admin-.txt" whatever the user; unelevated runs get
        // "log-<user name>-.txt".
        return Path.Combine(
            GetLogPath(),
            $"log-{(AppInfoProvider.IsRunningAsAdmin() ? "admin" : Environment.UserName)}-.txt"
        );
    }
}
