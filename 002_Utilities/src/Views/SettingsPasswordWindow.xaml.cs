/*
 * Prompts for the settings password. OK sets DialogResult true, which closes the modal dialog, and
 * the caller then reads Password.
 */
using System.Windows;

namespace SelveVan.Fe2.Desktop.Views;

public partial class SettingsPasswordWindow : Window
{
    public SettingsPasswordWindow()
    {
        InitializeComponent();
    }

    public string Password => PasswordInput.Password;

    private void ButtonOkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
