/*
 * Dialog for a new settings password. Each password box is copied into the view model whenever it
 * changes, because PasswordBox.Password cannot be data-bound. OK asks the view model to change the
 * password and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using SelveVan.Fe2.Desktop.Utilities;
using SelveVan.Fe2.Desktop.ViewModels;

namespace SelveVan.Fe2.Desktop.Views;

public partial class ChangeSettingsPasswordView : Window
{
    private ChangeSettingsPasswordViewModel ViewModel => (ChangeSettingsPasswordViewModel)DataContext;

    public ChangeSettingsPasswordView(SettingsHandler settingsHandler)
    {
        // The view model is set before InitializeComponent, so XAML bindings find it when they are
        // created.
        DataContext = new ChangeSettingsPasswordViewModel(settingsHandler);
        InitializeComponent();
    }

    private void Password1Changed(object sender, RoutedEventArgs e)
    {
        ViewModel.Password1 = ((PasswordBox)sender).Password;
    }

    private void Password2Changed(object sender, RoutedEventArgs e)
    {
        ViewModel.Password2 = ((PasswordBox)sender).Password;
    }

    private void ButtonOkClick(object sender, RoutedEventArgs e)
    {
        ViewModel.ChangePassword();
        Close();
    }
}
