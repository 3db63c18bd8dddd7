/*
 * Settings model holding the FE2 login, an optional settings password and the view, overview and
 * filter options. Every string defaults to empty and every nested object is created up front, so a
 * fresh instance has no null parts but fails login validation.
 */
using System.Collections.Generic;

namespace SelveVan.Fe2.Desktop.Models
{
    public class Settings
    {
        public string Url { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string TwoFactorSecret { get; set; } = string.Empty;
        /// <summary>
        /// Empty means the settings open without a password prompt.
        /// </summary>
        public string SettingsPassword { get; set; } = string.Empty;
        public bool ForceExternalId { get; set; }
        public ViewSettings View { get; set; } = new();
        public OverviewSettings Overview { get; set; } = new();
        public FilterSettings UnitsFilter { get; set; } = new();
        public FilterSettings AlarmGroupsFilter { get; set; } = new();
    }

    public class ViewSettings
    {
        public StartPage StartPage { get; set; }
        public bool StartMaximized { get; set; }
        public AppMode AppMode { get; set; }
    }

    public class OverviewSettings
    {
        public bool AlarmHistoryFilterEnabled { get; set; }
        /// <summary>
        /// Default of 24 hours, which the view model restores when the history filter is switched
        /// off.
        /// </summary>
        public int AlarmHistoryFilterHours { get; set; } = 24;
        public bool ShowEmptyQueues { get; set; }
        public bool WrapQueues { get; set; }
    }

    public class FilterSettings
    {
        public bool Enabled { get; set; }
        public bool IsBlacklist { get; set; }
        public bool IsRegex { get; set; }
        public List<string> Items { get; set; } = new();
    }
}
