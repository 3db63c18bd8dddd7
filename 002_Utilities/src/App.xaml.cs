/*
 * Sets up daily-rolling file logging and loads the settings. When they fail validation, the
 * settings dialog is shown before anything else, and leaving it without confirming ends the
 * program. Otherwise closing the main window ends it, and exit flushes the log.
 */
using System.Windows;
using SelveVan.Fe2.Desktop.Utilities;
using SelveVan.Fe2.Desktop.Views;
using Serilog;

namespace SelveVan.Fe2.Desktop;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(PathProvider.GetLogFilePath(), rollingInterval: RollingInterval.Day)
            .CreateLogger();
        Log.Information("Starting SelveVan.Fe2.Desktop {Version}", AppInfoProvider.GetVersion());

        // the first-start settings dialog must not end the program when it closes
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        var settingsHandler = new SettingsHandler();
        settingsHandler.LoadSettings();
        // The dialog opens only for invalid settings; cancelling it (false) and closing it (null)
        // both count as not confirmed.
        if (!settingsHandler.CheckIfSettingsAreVaild() && new SettingsWindow(settingsHandler).ShowDialog() != true)
        {
            Log.Information("No valid settings, exiting");
            Shutdown();
            return;
        }

        MainWindow = new MainWindow(settingsHandler);
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        MainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Log.CloseAndFlush();
        base.OnExit(e);
    }
}
