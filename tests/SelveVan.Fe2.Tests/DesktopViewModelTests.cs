/*
 * Tests the desktop view models and helpers without opening a window. They cover settings
 * validation through SettingsViewModel's per-property error indexer, the reset of the history
 * hours, the start page display text and URL, the mode switch button, and the rules for a new
 * settings password. Each test builds a SettingsHandler from a file name and fills its Settings
 * directly; none calls LoadSettings.
 */
using System;
using SelveVan.Fe2.Desktop.Models;
using SelveVan.Fe2.Desktop.Utilities;
using SelveVan.Fe2.Desktop.ViewModels;
using Xunit;

namespace SelveVan.Fe2.Tests;

public class SettingsViewModelTests
{
    /// <summary>
    /// Minimal settings that pass validation: URL, username and password are set, and everything
    /// else keeps its default.
    /// </summary>
    private static SettingsHandler ValidSettingsHandler()
    {
        var settingsHandler = new SettingsHandler("settings.secure");
        settingsHandler.Settings.Url = "https://fe2.example";
        settingsHandler.Settings.Username = "admin";
        settingsHandler.Settings.Password = "admin123";
        return settingsHandler;
    }

    [Fact]
    public void FirstStartAsksForSettingsUntilTheyAreValid()
    {
        // Fresh settings have empty login fields and so fail, which is what makes App show the
        // settings dialog on first start.
        Assert.False(new SettingsHandler("settings.secure").CheckIfSettingsAreVaild());
        Assert.True(ValidSettingsHandler().CheckIfSettingsAreVaild());
    }

    [Fact]
    public void ValidSettingsCanBeSaved()
    {
        // WrapQueues has no validation rule, so setting it leaves the model valid. An empty Error
        // string means no failures.
        var viewModel = new SettingsViewModel(ValidSettingsHandler()) { WrapQueues = true };

        Assert.True(viewModel.IsValid);
        Assert.Equal(string.Empty, viewModel.Error);
    }

    [Theory]
    [InlineData(nameof(SettingsViewModel.Url), "", "'Url' must not be empty.")]
    [InlineData(nameof(SettingsViewModel.Url), "fe2.example", "URL must start with http:// or https://")]
    [InlineData(nameof(SettingsViewModel.Username), "", "'Username' must not be empty.")]
    [InlineData(nameof(SettingsViewModel.Password), "", "'Password' must not be empty.")]
    [InlineData(nameof(SettingsViewModel.AlarmHistoryFilterHours), "zwölf", "Die Stunden müssen eine ganze Zahl größer 0 sein")]
    public void InvalidFieldIsReportedUnderItsProperty(string property, string value, string expectedError)
    {
        var viewModel = new SettingsViewModel(ValidSettingsHandler());
        // Sets the property by name through reflection. Every property under test takes a string,
        // so the hours are text in the view model, and a non-number such as zwölf fails with the
        // hours message.
        typeof(SettingsViewModel).GetProperty(property)!.SetValue(viewModel, value);

        Assert.False(viewModel.IsValid);
        Assert.Equal(expectedError, viewModel[property]);
        // Other fields stay free of errors; TwoFactorSecret has no rule, so any message here would
        // have leaked from the invalid field.
        Assert.Equal(string.Empty, viewModel[nameof(SettingsViewModel.TwoFactorSecret)]);
    }

    [Fact]
    public void SwitchingHistoryFilterOffResetsInvalidHours()
    {
        // Starts with the filter on and empty hours, which is invalid.
        var viewModel = new SettingsViewModel(ValidSettingsHandler()) { AlarmHistoryFilterEnabled = true, AlarmHistoryFilterHours = "" };

        viewModel.AlarmHistoryFilterEnabled = false;

        Assert.Equal("24", viewModel.AlarmHistoryFilterHours);
        Assert.True(viewModel.IsValid);
    }

    [Theory]
    [InlineData(nameof(StartPage.Default), "Standard", "https://fe2.example")]
    [InlineData(nameof(StartPage.Queues), "Warteschlangen", "https://fe2.example/#!/main/queues")]
    [InlineData(nameof(StartPage.ManualAlarm), "Manueller Alarm", "https://fe2.example/#!/main/alarm/?mode=ALARM")]
    [InlineData(nameof(StartPage.FireStationTableau), "Wache - Tableau", "https://fe2.example/#!/main/wache/?tab=TABLEAU")]
    public void StartPageSelectionBelongsToStartPageUrl(string startPage, string selection, string expectedUrl)
    {
        var settingsHandler = ValidSettingsHandler();
        settingsHandler.Settings.View.StartPage = Enum.Parse<StartPage>(startPage);

        // Three mappings are checked: stored enum to display text, display text set on a fresh
        // view model read back unchanged, and enum to URL through UrlProvider.
        Assert.Equal(selection, new SettingsViewModel(settingsHandler).StartPageSelection);
        Assert.Equal(selection, new SettingsViewModel(ValidSettingsHandler()) { StartPageSelection = selection }.StartPageSelection);
        Assert.Equal(expectedUrl, UrlProvider.GetStartPageUrl(settingsHandler.Settings));
    }
}

public class MainWindowViewModelTests
{
    [Theory]
    [InlineData(nameof(AppMode.OnlyFe2), false)]
    [InlineData(nameof(AppMode.OnlyContainer), false)]
    [InlineData(nameof(AppMode.Fe2DefaultAndContainer), true)]
    [InlineData(nameof(AppMode.ContainerDefaultAndFe2), true)]
    public void SwitchModeButtonShowsOnlyForBothModes(string appMode, bool expected)
    {
        var settingsHandler = new SettingsHandler("settings.secure");
        settingsHandler.Settings.View.AppMode = Enum.Parse<AppMode>(appMode);

        // Read straight after construction, so it depends only on Settings.View.AppMode.
        Assert.Equal(expected, new MainWindowViewModel(settingsHandler).ShowSwitchModeButton);
    }
}

public class ChangeSettingsPasswordViewModelTests
{
    [Theory]
    [InlineData("abc12", "abc12", false, "Passwort muss mindestens 6 Zeichen lang sein")]
    [InlineData("abc123", "abc124", false, "Die Passwörter stimmen nicht überein")]
    [InlineData("abc123", "abc123", true, "")]
    public void ValidateChecksLengthAndRepetition(string password1, string password2, bool expectedValid, string expectedError)
    {
        // Length is checked before equality: abc12 fails for being shorter than 6 even though both
        // entries match. Valid input gives an empty error.
        var viewModel = new ChangeSettingsPasswordViewModel(new SettingsHandler("settings.secure")) { Password1 = password1, Password2 = password2 };

        Assert.Equal(expectedValid, viewModel.IsValid);
        Assert.Equal(expectedError, viewModel.ValidationError);
    }
}
