/*
 * Hosts the FE2 web frontend in a WebView2 control and shows or hides that control according to
 * the configured app mode. Once the window has loaded, it logs in through the connector. If the
 * server issued a refresh token, it hands the tokens to the browser as cookies, then navigates to
 * the start page. A failed login is logged and shown, but navigation still happens. Opening
 * settings may first ask for the settings password, and a confirmed settings dialog repeats the
 * login and navigation.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using SelveVan.Fe2.Connector.WebApi;
using SelveVan.Fe2.Connector.WebApi.Models;
using SelveVan.Fe2.Desktop.Models;
using SelveVan.Fe2.Desktop.Utilities;
using SelveVan.Fe2.Desktop.ViewModels;
using Serilog;

namespace SelveVan.Fe2.Desktop.Views;

public partial class MainWindow : Window
{
    private readonly SettingsHandler _settingsHandler;
    /// <summary>
    /// Mode currently shown; the switch button flips between the two values.
    /// </summary>
    private CurrentAppMode _currentAppMode;

    public MainWindow(SettingsHandler settingsHandler)
    {
        _settingsHandler = settingsHandler;
        DataContext = new MainWindowViewModel(settingsHandler);
        InitializeComponent();

        var view = settingsHandler.Settings.View;
        if (view.StartMaximized)
        {
            WindowState = WindowState.Maximized;
        }
        // Both container modes start with the WebView hidden; OnlyFe2 and Fe2DefaultAndContainer
        // start with it visible.
        ShowMode(view.AppMode is AppMode.OnlyContainer or AppMode.ContainerDefaultAndFe2 ? CurrentAppMode.Container : CurrentAppMode.Fe2);
        // Login and navigation wait for Loaded because a constructor cannot await.
        Loaded += async (_, _) => await LoadStartPageAsync();
    }

    private async Task LoadStartPageAsync()
    {
        var settings = _settingsHandler.Settings;
        // The core must be ready before its cookie manager or Navigate is used. This call sits
        // outside the try, so a failure here is not reported as a login error.
        await WebView.EnsureCoreWebView2Async();
        try
        {
            // An empty secret becomes null, so the connector logs in without a second factor.
            var fe2WebApi = new Fe2WebApi(new LoginDetails
            {
                Url = settings.Url,
                Username = settings.Username,
                Password = settings.Password,
                TwoFactorSecret = string.IsNullOrEmpty(settings.TwoFactorSecret) ? null : settings.TwoFactorSecret
            });
            await fe2WebApi.LoginAsync();

            // Without a refresh token (the older JWT header mode), no cookies are set and the page
            // opens without them.
            if (fe2WebApi.RefreshToken != null)
            {
                // FE2 2.39+: the web frontend authenticates with the same cookies the connector uses
                var cookieManager = WebView.CoreWebView2.CookieManager;
                var host = new Uri(settings.Url).Host;
                var accessCookie = cookieManager.CreateCookie("access_token", fe2WebApi.AccessToken, host, "/");
                // This path means the browser sends the refresh cookie only to the refresh
                // endpoint.
                var refreshCookie = cookieManager.CreateCookie("refresh_token", fe2WebApi.RefreshToken, host, "/rest/login/refresh");
                // HttpOnly keeps page scripts from reading either token.
                accessCookie.IsHttpOnly = refreshCookie.IsHttpOnly = true;
                cookieManager.AddOrUpdateCookie(accessCookie);
                cookieManager.AddOrUpdateCookie(refreshCookie);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Login to FE2 failed");
            MessageBox
                .Show(
                    "Die Anmeldung bei FE2 wurde mit folgendem Fehler abgebrochen:\n" + ex.Message,
                    "Anmeldung fehlgeschlagen",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
        }

        // Reached after a failed login too, so the FE2 page is always opened.
        WebView.CoreWebView2.Navigate(UrlProvider.GetStartPageUrl(settings));
    }

    private void ShowMode(CurrentAppMode mode)
    {
        _currentAppMode = mode;
        WebView.Visibility = mode == CurrentAppMode.Fe2 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ButtonSwitchModeClick(object sender, RoutedEventArgs e)
    {
        ShowMode(_currentAppMode == CurrentAppMode.Fe2 ? CurrentAppMode.Container : CurrentAppMode.Fe2);
    }

    private async void ButtonSettingsClick(object sender, RoutedEventArgs e)
    {
        var settingsPassword = _settingsHandler.Settings.SettingsPassword;
        // An empty settings password skips the prompt. Otherwise the entered text must match
        // exactly, and cancelling the prompt aborts.
        if (settingsPassword != string.Empty)
        {
            var passwordWindow = new SettingsPasswordWindow { Owner = this };
            if (passwordWindow.ShowDialog() != true)
            {
                return;
            }
            if (passwordWindow.Password != settingsPassword)
            {
                Log.Warning("Wrong settings password entered");
                MessageBox.Show("Das Passwort ist falsch.", "Zugriff verweigert", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        // Only a confirmed settings dialog triggers a new login and navigation with the changed
        // settings.
        if (new SettingsWindow(_settingsHandler) { Owner = this }.ShowDialog() == true)
        {
            await LoadStartPageAsync();
        }
    }
}
