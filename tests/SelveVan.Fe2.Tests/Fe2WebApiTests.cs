/*
 * Runs the connector against two in-process Fe2Server instances, one in cookie mode and one in
 * pre-2.39 mode. The tests cover tokens, two-factor login, the messages of failed logins and the
 * validation of login details. The users admin, totp and newuser must exist in the server's
 * configured Users section.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using SelveVan.Fe2.Connector.WebApi;
using SelveVan.Fe2.Connector.WebApi.Models;
using Xunit;

namespace SelveVan.Fe2.Tests;

public class Fe2ServerFixture : IAsyncLifetime
{
	/// <summary>
	/// Port 0 lets the system pick a free port; Url reads the bound address back after StartAsync.
	/// </summary>
	private readonly WebApplication _server = Fe2Server.Create("--urls", "http://127.0.0.1:0");
	/// <summary>
	/// --Pre239=true becomes the Pre239 configuration value, so this server answers without a
	/// refresh token.
	/// </summary>
	private readonly WebApplication _pre239Server = Fe2Server.Create("--urls", "http://127.0.0.1:0", "--Pre239=true");

	public string Url => _server.Urls.First();
	public string Pre239Url => _pre239Server.Urls.First();

	public async Task InitializeAsync()
	{
		await _server.StartAsync();
		await _pre239Server.StartAsync();
	}

	public async Task DisposeAsync()
	{
		await _server.DisposeAsync();
		await _pre239Server.DisposeAsync();
	}
}

/// <summary>
/// IClassFixture shares one fixture, so both servers start once for all tests in this class.
/// </summary>
public class Fe2WebApiLoginTests(Fe2ServerFixture fe2) : IClassFixture<Fe2ServerFixture>
{
	private static async Task<Fe2WebApi> LoginAsync(string url, string username, string password, string? secret = null)
	{
		var api = new Fe2WebApi(new LoginDetails { Url = url, Username = username, Password = password, TwoFactorSecret = secret });
		await api.LoginAsync();
		return api;
	}

	[Fact]
	public async Task CookieModeLoginSetsAccessAndRefreshToken()
	{
		var api = await LoginAsync(fe2.Url, "admin", "admin123");

		Assert.NotNull(api.AccessToken);
		Assert.NotNull(api.RefreshToken);
		Assert.True(api.AccessTokenExpiration > DateTime.UtcNow);
		// Fe2Server issues 30-minute access tokens and one-day refresh tokens, so the refresh
		// expiry comes later.
		Assert.True(api.RefreshTokenExpiration > api.AccessTokenExpiration);
	}

	[Fact]
	public async Task Pre239LoginUsesJwtWithoutRefreshToken()
	{
		var api = await LoginAsync(fe2.Pre239Url, "admin", "admin123");

		Assert.True(api.AccessTokenExpiration > DateTime.UtcNow);
		Assert.Null(api.RefreshToken);
		Assert.Null(api.RefreshTokenExpiration);
	}

	[Fact]
	public async Task TwoFactorLoginSendsCurrentTotp()
	{
		// The connector derives the current TOTP from this Base32 secret, and the server accepts
		// it only if user totp is configured with the same secret.
		var api = await LoginAsync(fe2.Url, "totp", "totp123", "JBSWY3DPEHPK3PXP");

		Assert.NotNull(api.AccessToken);
		Assert.NotNull(api.RefreshToken);
	}

	/// <summary>
	/// totp without a secret fails in the connector once the server asks for a second factor.
	/// newuser gets FIRST_SECOND_FACTOR_LOGIN. A different secret yields a TOTP the server rejects.
	/// Server-side failures end in the status in brackets.
	/// </summary>
	[Theory]
	[InlineData("admin", "wrong", null, "Invalid username or password [401]")]
	[InlineData("totp", "totp123", null, "please provide 2FA secret for user totp")]
	[InlineData("newuser", "newuser123", null, "2FA has not yet been set up for user newuser")]
	[InlineData("totp", "totp123", "GEZDGNBVGY3TQOJQ", "Invalid 2FA key [401]")]
	public async Task FailedLoginThrowsWithReason(string username, string password, string? secret, string expected)
	{
		var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => LoginAsync(fe2.Url, username, password, secret));

		// Contains rather than Equal, so the message may carry text around the reason.
		Assert.Contains(expected, exception.Message);
	}
}

public class LoginDetailsValidationTests
{
	[Fact]
	public void ConstructorRejectsInvalidLoginDetails()
	{
		// With no password, the constructor itself throws, naming the failing property.
		var exception = Assert.Throws<ArgumentException>(() => new Fe2WebApi(new LoginDetails { Url = "http://fe2", Username = "admin" }));

		Assert.Contains("Password", exception.Message);
	}

	[Theory]
	[InlineData("", "'Url' must not be empty.")]
	[InlineData("ftp://host/", "URL must start with http:// or https://")]
	[InlineData("http://", "Invalid URL")]
	[InlineData("http://fe2/", "URL cannot end with a /")]
	public void ValidationErrorsGiveFirstFailurePerProperty(string url, string expected)
	{
		// Only Url is set, so Username and Password fail too. The keys keep the order Url,
		// Username, Password, and each holds just its first failure: an empty URL reports the
		// not-empty rule rather than the scheme rule.
		var errors = Fe2WebApi.GetValidationErrorsPerProperty(new LoginDetails { Url = url });

		Assert.Equal(expected, errors["Url"]);
		Assert.Equal(["Url", "Username", "Password"], errors.Keys);
	}

	[Fact]
	public void ValidLoginDetailsGiveNoErrors()
	{
		// A port in the URL is accepted as long as it has no trailing slash.
		Assert.Empty(Fe2WebApi.GetValidationErrorsPerProperty(new LoginDetails { Url = "https://fe2.example:83", Username = "admin", Password = "admin123" }));
	}
}
