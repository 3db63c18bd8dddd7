/*
 * Edits a deep copy of the handler's Settings, so changes stay private until saved. Each bound
 * property reads and writes the copy, and every change notification revalidates the whole copy to
 * refresh IsValid. The IDataErrorInfo members expose the same validator's messages, per property
 * and in total. Filter lists and alarm-history hours are edited as text and converted.
 * SaveSettings turns the text back into lists, keeps the handler's current settings password,
 * swaps the copy in and writes it through the handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Windows;
using SelveVan.Fe2.Desktop.Models;
using SelveVan.Fe2.Desktop.Utilities;

namespace SelveVan.Fe2.Desktop.ViewModels;

internal class SettingsViewModel : ViewModelBase, IDataErrorInfo
{
    private readonly SettingsHandler _settingsHandler;
    /// <summary>
    /// Made by a JSON round trip, so nested objects are new instances and edits never reach the
    /// handler's Settings before SaveSettings; only members the serializer writes carry over.
    /// </summary>
    private readonly Settings _settingsClone;
    private readonly SettingsValidator _validator = new();
    
    /// <summary>
    /// Display names for StartPage values; StartPageToString and StringToStartPage must map them
    /// one to one, because the selection is shown and written back as these strings.
    /// </summary>
    private const string DefaultStartPage = "Standard";
    private const string QueuesStartPage = "Warteschlangen";
    private const string AlarmStartPage = "Manueller Alarm";
    private const string FireStationTableauStartPage = "Wache - Tableau";

    /// <summary>
    /// Raw text of the hours box, kept apart from the numeric setting so unparsable input stays
    /// visible while the stored value becomes 0.
    /// </summary>
    private string _alarmHistoryFilterHours;

    private bool _isValid;
    
    /// <summary>
    /// Filter items as one multi-line string; they become lists only in SaveSettings, so until then
    /// validation of the copy still sees the lists as loaded.
    /// </summary>
    private string _unitsFilterItems = string.Empty;
    private string _alarmGroupsFilterItems = string.Empty;

    public SettingsViewModel(SettingsHandler settingsHandler)
    {
        _settingsHandler = settingsHandler;
        _settingsClone = JsonSerializer.Deserialize<Settings>(
            JsonSerializer.Serialize(_settingsHandler.Settings)
        ) ?? new Settings();

        // One item per line; for example, ["A", "B"] becomes "A\r\nB" on Windows.
        UnitsFilterItems = string.Join(Environment.NewLine, _settingsClone.UnitsFilter.Items);
        AlarmGroupsFilterItems = string.Join(Environment.NewLine, _settingsClone.AlarmGroupsFilter.Items);
        _alarmHistoryFilterHours = _settingsClone.Overview.AlarmHistoryFilterHours.ToString();
    }

    public string Url
    {
        get => _settingsClone.Url;
        set
        {
            if (_settingsClone.Url != value)
            {
                _settingsClone.Url = value;
                OnPropertyChanged();
            }
        }
    }

    public string Username
    {
        get => _settingsClone.Username;
        set
        {
            if (_settingsClone.Username != value)
            {
                _settingsClone.Username = value;
                OnPropertyChanged();
            }
        }
    }

    public string Password
    {
        get => _settingsClone.Password;
        set
        {
            if (_settingsClone.Password != value)
            {
                _settingsClone.Password = value;
                OnPropertyChanged();
            }
        }
    }

    public string TwoFactorSecret
    {
        get => _settingsClone.TwoFactorSecret;
        set
        {
            if (_settingsClone.TwoFactorSecret != value)
            {
                _settingsClone.TwoFactorSecret = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Rebuilt on every read, with one display name per enum value in declaration order.
    /// </summary>
    public static System.Collections.Generic.List<string> StartPageList => Enum
        .GetValues<StartPage>()
        .Select(x => StartPageToString(x))
        .ToList();
    
    public string StartPageSelection
    {
        get => StartPageToString(_settingsClone.View.StartPage);
        set
        {
            // Compares display strings, so assigning the same text again does nothing; an unknown
            // string throws from StringToStartPage.
            if (StartPageToString(_settingsClone.View.StartPage) != value)
            {
                _settingsClone.View.StartPage = StringToStartPage(value);
                OnPropertyChanged();
            }
        }
    }

    private static string StartPageToString(StartPage startPage)
    {
        return startPage switch
        {
            StartPage.Default => DefaultStartPage,
            StartPage.Queues => QueuesStartPage,
            StartPage.ManualAlarm => AlarmStartPage,
            StartPage.FireStationTableau => FireStationTableauStartPage,
            _ => throw new NotImplementedException($"Unhandled start page type {startPage}")
        };
    }
    
    private static StartPage StringToStartPage(string startPage)
    {
        return startPage switch
        {
            DefaultStartPage => StartPage.Default,
            QueuesStartPage => StartPage.Queues,
            AlarmStartPage => StartPage.ManualAlarm,
            FireStationTableauStartPage => StartPage.FireStationTableau,
            _ => throw new NotImplementedException("Unhandled start page type " + startPage)
        };
    }

    public bool StartMaximized
    {
        get => _settingsClone.View.StartMaximized;
        set
        {
            if (_settingsClone.View.StartMaximized != value)
            {
                _settingsClone.View.StartMaximized = value;
                OnPropertyChanged();
            }
        }
    }
    
    public bool AlarmHistoryFilterEnabled
    {
        get => _settingsClone.Overview.AlarmHistoryFilterEnabled;
        set
        {
            if (_settingsClone.Overview.AlarmHistoryFilterEnabled != value)
            {
                // Turning the filter off while the stored hours are 0 (empty or non-numeric text)
                // resets the box to "24", so re-enabling later starts from 24 hours rather than 0.
                if (!value && _settingsClone.Overview.AlarmHistoryFilterHours == 0)
                {
                    AlarmHistoryFilterHours = "24";
                }
                _settingsClone.Overview.AlarmHistoryFilterEnabled = value;
                OnPropertyChanged();
            }
        }
    }

    public string AlarmHistoryFilterHours
    {
        get => _alarmHistoryFilterHours;
        set
        {
            if (_alarmHistoryFilterHours != value)
            {
                _alarmHistoryFilterHours = value;
                // Any text that is not an integer, including empty text, stores 0; "12" stores 12,
                // while "12h" stores 0 and the box still shows "12h".
                if (int.TryParse(value, out var result))
                {
                    _settingsClone.Overview.AlarmHistoryFilterHours = result;
                }
                else
                {
                    _settingsClone.Overview.AlarmHistoryFilterHours = 0;
                }

                OnPropertyChanged();
            }
        }
    }
    
    public bool ShowEmptyQueues
    {
        get => _settingsClone.Overview.ShowEmptyQueues;
        set
        {
            if (_settingsClone.Overview.ShowEmptyQueues != value)
            {
                _settingsClone.Overview.ShowEmptyQueues = value;
                OnPropertyChanged();
            }
        }
    }

    public bool WrapQueues
    {
        get => _settingsClone.Overview.WrapQueues;
        set
        {
            if (_settingsClone.Overview.WrapQueues != value)
            {
                _settingsClone.Overview.WrapQueues = value;
                OnPropertyChanged();
            }
        }
    }

    public bool UnitsFilterEnabled
    {
        get => _settingsClone.UnitsFilter.Enabled;
        set
        {
            if (_settingsClone.UnitsFilter.Enabled != value)
            {
                _settingsClone.UnitsFilter.Enabled = value;
                OnPropertyChanged();
            }
        }
    }
    public bool UnitsFilterIsBlacklist
    {
        get => _settingsClone.UnitsFilter.IsBlacklist;
        set
        {
            if (_settingsClone.UnitsFilter.IsBlacklist != value)
            {
                _settingsClone.UnitsFilter.IsBlacklist = value;
                OnPropertyChanged();
                // The label text depends on IsBlacklist, so its binding is refreshed as well.
                OnPropertyChanged(nameof(UnitsFilterListTypLable));
            }
        }
    }
    public bool UnitsFilterIsRegex
    {
        get => _settingsClone.UnitsFilter.IsRegex;
        set
        {
            if (_settingsClone.UnitsFilter.IsRegex != value)
            {
                _settingsClone.UnitsFilter.IsRegex = value;
                OnPropertyChanged();
            }
        }
    }

    public string UnitsFilterItems
    {
        get => _unitsFilterItems;
        set
        {
            if (_unitsFilterItems != value)
            {
                _unitsFilterItems = value;
                OnPropertyChanged();
            }
        }
    }

    public string UnitsFilterListTypLable
    {
        // For example, IsBlacklist true gives "Blacklist, ein Eintrag pro Zeile".
        get => (_settingsClone.UnitsFilter.IsBlacklist ? "Blacklist" : "Whitelist") + ", ein Eintrag pro Zeile";
    }

    public bool ForceExternalIdGeneration
    {
        get => _settingsClone.ForceExternalId;
        set
        {
            if (_settingsClone.ForceExternalId != value)
            {
                _settingsClone.ForceExternalId = value;
                OnPropertyChanged();
            }
        }
    }
    
    public bool AlarmGroupsFilterEnabled
    {
        get => _settingsClone.AlarmGroupsFilter.Enabled;
        set
        {
            if (_settingsClone.AlarmGroupsFilter.Enabled != value)
            {
                _settingsClone.AlarmGroupsFilter.Enabled = value;
                OnPropertyChanged();
            }
        }
    }

    public bool AlarmGroupsFilterIsBlacklist
    {
        get => _settingsClone.AlarmGroupsFilter.IsBlacklist;
        set
        {
            if (_settingsClone.AlarmGroupsFilter.IsBlacklist != value)
            {
                _settingsClone.AlarmGroupsFilter.IsBlacklist = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AlarmGroupsFilterListTypLable));
            }
        }
    }

    public bool AlarmGroupsFilterIsRegex
    {
        get => _settingsClone.AlarmGroupsFilter.IsRegex;
        set
        {
            if (_settingsClone.AlarmGroupsFilter.IsRegex != value)
            {
                _settingsClone.AlarmGroupsFilter.IsRegex = value;
                OnPropertyChanged();
            }
        }
    }

    public string AlarmGroupsFilterItems
    {
        get => _alarmGroupsFilterItems;
        set
        {
            if (_alarmGroupsFilterItems != value)
            {
                _alarmGroupsFilterItems = value;
                OnPropertyChanged();
            }
        }
    }

    public string AlarmGroupsFilterListTypLable
    {
        get => (_settingsClone.AlarmGroupsFilter.IsBlacklist ? "Blacklist" : "Whitelist") + ", ein Eintrag pro Zeile";
    }

    /// <summary>
    /// Recomputed inside OnPropertyChanged; this setter's own notification validates again, but the
    /// second assignment is equal, so the chain stops.
    /// </summary>
    public bool IsValid
    {
        get => _isValid;
        set
        {
            if (_isValid != value)
            {
                _isValid = value;
                OnPropertyChanged();
            }
        }
    }

    public string this[string columnName]
    {
        get
        {
            // Validate the specific property
            var result = _validator.Validate(_settingsClone);
            // Validates the whole copy for each bound column and returns the first message whose
            // PropertyName equals the binding's name; an empty string means no error.
            var failure = result.Errors.FirstOrDefault(error => error.PropertyName == columnName);

            if (failure != null)
            {
                return failure.ErrorMessage;
            }

            return "";
        }
    }

    public string Error
    {
        get
        {
            // Overall validation error summary
            if (_validator != null)
            {
                var result = _validator.Validate(_settingsClone);
                if (result != null && result.Errors.Count != 0)
                {
                    // Every message, one per line; an empty string when the copy is valid.
                    return string.Join(Environment.NewLine, result.Errors.Select(x => x.ErrorMessage).ToArray());
                }
            }

            return string.Empty;
        }
    }

    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        // IsValid is updated before listeners hear of the change, so handlers that read IsValid
        // already see the new state.
        IsValid = _validator.Validate(_settingsClone).IsValid;
        base.OnPropertyChanged(propertyName);
    }

    public void SaveSettings()
    {
        if (IsValid)
        {
            // Splits on the platform newline, trims each line and drops blank ones; for example,
            // "A\r\n  B \r\n\r\n" becomes ["A", "B"].
            _settingsClone.UnitsFilter.Items = UnitsFilterItems
                .Split([Environment.NewLine], StringSplitOptions.TrimEntries)
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .ToList();
            _settingsClone.AlarmGroupsFilter.Items = AlarmGroupsFilterItems
                .Split([Environment.NewLine], StringSplitOptions.TrimEntries)
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .ToList();
            // The password is not edited here; taking the handler's current value keeps one set
            // through the change-password dialog while this window was open, instead of the copy's
            // older value.
            _settingsClone.SettingsPassword = _settingsHandler.Settings.SettingsPassword;
            // The swap happens before the write, so a failed save leaves the new values in memory
            // but not on disk.
            _settingsHandler.Settings = _settingsClone;
            try
            {
                _settingsHandler.SaveSettings();
            }
            catch (Exception ex)
            {
                // The error is shown and swallowed, so the caller continues as after a successful
                // save.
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
            // Invalid settings throw instead of saving; SettingsWindow does not catch this.
            throw new InvalidOperationException("Settings are not valid");
        }
    }
}
