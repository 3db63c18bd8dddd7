/*
 * Rejects login details with an empty username or password, or with a URL that is empty, not an
 * absolute http or https address, or ending in a slash.
 */
using FluentValidation;
using System;

namespace SelveVan.Fe2.Connector.WebApi.Models;

public class LoginDetailsValidator : AbstractValidator<LoginDetails>
{
	public LoginDetailsValidator()
	{
		// GetValidationErrorsPerProperty keeps only the first failing URL check's message.
		RuleFor(x => x.Url).NotEmpty().Must(x =>
			{
				return x.StartsWith("http://") || x.StartsWith("https://");
			}).WithMessage("URL must start with http:// or https://")
			.Must(x => Uri.TryCreate(x, UriKind.Absolute, out _)).WithMessage("Invalid URL")
			.Must(x => !x.EndsWith('/')).WithMessage("URL cannot end with a /");
		RuleFor(x => x.Username).NotEmpty();
		RuleFor(x => x.Password).NotEmpty();
	}
}
