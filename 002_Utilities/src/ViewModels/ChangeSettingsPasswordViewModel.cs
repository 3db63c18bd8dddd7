/*
 * Backs the password-change dialog. Both entry fields are revalidated on every change, and IsValid
 * and ValidationError publish the outcome. ChangePassword writes the password into the shared
 * handler's Settings and saves the whole settings file through it.
 */
using System;
using System.Windows;
using SelveVan.Fe2.Desktop.Utilities;

namespace SelveVan.Fe2.Desktop.ViewModels;

internal class ChangeSettingsPasswordViewModel : ViewModelBase
{
    private readonly SettingsHandler _settingsHandler;
    private string _password1 = string.Empty;
    private string _password2 = string.Empty;
    private string _validationError = string.Empty;
    private bool _isValid = false;

    public ChangeSettingsPasswordViewModel(SettingsHandler settingsHandler)
    {
        _settingsHandler = settingsHandler;
        // Runs once at construction, so an empty form starts invalid and already shows the length
        // message.
        Validate();
    }

    public string Password1
    {
        get => _password1;
        set
        {
            if (_password1 != value)
            {
                _password1 = value;
                OnPropertyChanged();
                // Each edit revalidates, so IsValid tracks both fields live.
                Validate();
            }
        }
    }

    public string Password2
    {
        get => _password2;
        set
        {
            if (_password2 != value)
            {
                _password2 = value;
                OnPropertyChanged();
                Validate();
            }
        }
    }

    public string ValidationError
    {
        get => _validationError;
        private set
        {
            if (_validationError != value)
            {
                _validationError = value;
                OnPropertyChanged();
            }
        }
    }

    public bool IsValid
    {
        get => _isValid;
        private set
        {
            if (_isValid != value)
            {
                _isValid = value;
                OnPropertyChanged();
            }
        }
    }

    public void Validate()
    {
        // Length is checked first: "abc12" (5 characters) fails here even if both fields match;
        // only passwords of 6 or more characters reach the match check.
        if (Password1.Length < 6)
        {
            ValidationError = "Passwort muss mindestens 6 Zeichen lang sein";
            IsValid = false;
            return;
        }

        if (Password1 != Password2)
        {
            ValidationError = "Die Passwörter stimmen nicht überein";
            IsValid = false;
            return;
        }

        ValidationError = string.Empty;
        IsValid = true;
    }

    public void ChangePassword()
    {
        if (IsValid)
        {
            // Set on the live Settings before saving, so the new password stays in memory even if
            // the save below fails.
            _settingsHandler.Settings.SettingsPassword = Password1;
            try
            {
                _settingsHandler.SaveSettings();
            }
            catch (Exception ex)
            {
                // Save errors are shown to the user and not rethrown.
                MessageBox
                    .Show(
                        "Das Speichern der Einstellungen wurde mit folgendem Fehler abgebrochen:\n" + ex.Message,
                        "Speichern fehlgeschlagen",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
            }
        }
        else
        {
            // Calling this while the form is invalid throws instead of saving.
            throw new InvalidOperationException("Password is not valid");
        }
    }
}
