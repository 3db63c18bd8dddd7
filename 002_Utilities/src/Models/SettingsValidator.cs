/*
 * Validates the settings model with FluentValidation. Url, Username and Password go through the
 * connector's per-property check, and each message it returns is added as a failure under that
 * property name. The history hours must be above zero.
 */
using FluentValidation;
using SelveVan.Fe2.Connector.WebApi;
using SelveVan.Fe2.Connector.WebApi.Models;

namespace SelveVan.Fe2.Desktop.Models
{
    internal class SettingsValidator : AbstractValidator<Settings>
    {
        public SettingsValidator()
        {
            // Url, Username and Password follow the connector's own rules for login details
            RuleFor(x => x).Custom((settings, context) =>
            {
                var loginDetails = new LoginDetails { Url = settings.Url, Username = settings.Username, Password = settings.Password };
                foreach (var error in Fe2WebApi.GetValidationErrorsPerProperty(loginDetails))
                {
                    context.AddFailure(error.Key, error.Value);
                }
            });
            // The failure is reported under the bare name rather than the nested path, so a lookup
            // by AlarmHistoryFilterHours finds it.
            RuleFor(x => x.Overview.AlarmHistoryFilterHours).GreaterThan(0)
                .OverridePropertyName(nameof(OverviewSettings.AlarmHistoryFilterHours))
                .WithMessage("Die Stunden müssen eine ganze Zahl größer 0 sein");
        }
    }
}
