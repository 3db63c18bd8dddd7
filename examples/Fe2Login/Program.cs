/*
 * Command-line login check. It logs in with URL, username, password and an optional 2FA secret,
 * then prints the token expiry times. Having a refresh token marks cookie mode and lacking one
 * marks JWT header mode. It returns 1 on bad usage or on any error.
 */
using System;
using SelveVan.Fe2.Connector.WebApi;
using SelveVan.Fe2.Connector.WebApi.Models;

if (args.Length < 3)
{
	Console.Error.WriteLine("Usage: Fe2Login <url> <username> <password> [2fa-secret]");
	return 1;
}

try
{
	var api = new Fe2WebApi(new LoginDetails { Url = args[0], Username = args[1], Password = args[2], TwoFactorSecret = args.Length > 3 ? args[3] : null });
	await api.LoginAsync();
	Console.WriteLine($"Access token valid until {api.AccessTokenExpiration:u}");
	Console.WriteLine(api.RefreshToken != null
		? $"Cookie mode (FE2 2.39+), refresh token valid until {api.RefreshTokenExpiration:u}"
		: "JWT header mode (FE2 before 2.39)");
	return 0;
}
catch (Exception ex)
{
	Console.Error.WriteLine(ex.Message);
	return 1;
}
