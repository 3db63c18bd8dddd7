/*
 * Base class for view models that raises PropertyChanged with the calling member's name; the
 * method is virtual so SettingsViewModel can revalidate before each notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelveVan.Fe2.Desktop.ViewModels;

internal class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
