/*
 * Code-behind for the settings dialog: it sets a SettingsViewModel over the shared handler as its
 * DataContext. Its buttons either discard the view model's copy, save it through the view model,
 * or open the password dialog on the same handler.
 */
using System.Windows;
using SelveVan.Fe2.Desktop.Utilities;
using SelveVan.Fe2.Desktop.ViewModels;
using Serilog;

namespace SelveVan.Fe2.Desktop.Views;

public partial class SettingsWindow : Window
{
    private readonly SettingsHandler _settingsHandler;
    private SettingsViewModel ViewModel => (SettingsViewModel)DataContext;

    public SettingsWindow(SettingsHandler settingsHandler)
    {
        _settingsHandler = settingsHandler;
        // Set before InitializeComponent, so bindings find the view model when the XAML loads.
        DataContext = new SettingsViewModel(settingsHandler);
        InitializeComponent();
    }

    private void ButtonAbortClick(object sender, RoutedEventArgs e)
    {
        Log.Information("Discard settings and close dialog");
        // Nothing was handed to the handler, so closing here discards every edit.
        DialogResult = false;
        Close();
    }

    private void ButtonSaveClick(object sender, RoutedEventArgs e)
    {
        Log.Information("Saving settings and close dialog");
        // Invalid settings make this throw before DialogResult is set; a failed write is reported
        // inside the view model, and the dialog still closes with true.
        ViewModel.SaveSettings();
        DialogResult = true;
        Close();
    }

    private void ButtonChangePasswordClick(object sender, RoutedEventArgs e)
    {
        var changePasswordDialog = new ChangeSettingsPasswordView(_settingsHandler);
        changePasswordDialog.ShowDialog();
    }
}
