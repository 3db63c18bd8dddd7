/*
 * Reports whether a mode-switch button should show, which is true only when the settings allow
 * both modes, and re-announces that value whenever settings change.
 */
using SelveVan.Fe2.Desktop.Models;
using SelveVan.Fe2.Desktop.Utilities;
using System;

namespace SelveVan.Fe2.Desktop.ViewModels
{
    internal class MainWindowViewModel : ViewModelBase
    {
        private readonly SettingsHandler _settingsHandler;

        public MainWindowViewModel(SettingsHandler settingsHandler)
        {
            _settingsHandler = settingsHandler;
            _settingsHandler.SettingsChanged += SettingsHandler_SettingsChanged;
        }

        public bool ShowSwitchModeButton
        {
            get
            {
                // OnlyFe2 or OnlyContainer gives false; either combined mode gives true.
                return (_settingsHandler.Settings.View.AppMode == AppMode.Fe2DefaultAndContainer || _settingsHandler.Settings.View.AppMode == AppMode.ContainerDefaultAndFe2);
            }
        }

        private void SettingsHandler_SettingsChanged(object sender, EventArgs e)
        {
            // The getter reads settings live, so this notification alone refreshes bindings.
            OnPropertyChanged("ShowSwitchModeButton");
        }
    }
}
