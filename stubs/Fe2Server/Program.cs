// Stand-in for FE2's login API (POST /rest/login and /rest/login/2fa), the only part of the FE2 alarm server
// that the connector calls. FE2 itself cannot be had here. Users and the pre-2.39 mode come from appsettings.json.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using OtpNet;

Fe2Server.Create(args).Run();

public static class Fe2Server
{
	public static WebApplication Create(params string[] args)
	{
		var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
		var users = app.Configuration.GetSection("Users").Get<List<User>>() ?? [];
		var pre239 = app.Configuration.GetValue<bool>("Pre239");
		var signingCredentials = new SigningCredentials(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256);
		var oneTimeTokens = new ConcurrentDictionary<string, string>();

		string Jwt(string username, TimeSpan lifetime) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
			claims: [new Claim(JwtRegisteredClaimNames.Sub, username)], expires: DateTime.UtcNow.Add(lifetime), signingCredentials: signingCredentials));

		IResult LoggedIn(string username) => pre239
			? Results.Json(new { state = "OK", token = Jwt(username, TimeSpan.FromMinutes(30)) })
			: Results.Json(new { state = "OK", token = Jwt(username, TimeSpan.FromMinutes(30)), refreshToken = Jwt(username, TimeSpan.FromDays(1)) });

		static IResult Unauthorized(string message) => Results.Json(new { status = 401, message }, statusCode: 401);

		app.MapPost("/rest/login", (LoginRequest request) =>
		{
			var user = users.FirstOrDefault(u => u.Username == request.Username && u.Password == request.Password);
			if (user == null)
			{
				return Unauthorized("Invalid username or password");
			}
			if (!user.TwoFactorSetUp)
			{
				return Results.Json(new { state = "FIRST_SECOND_FACTOR_LOGIN" });
			}
			if (user.TwoFactorSecret == null)
			{
				return LoggedIn(user.Username);
			}
			var oneTimeToken = oneTimeTokens[user.Username] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
			return Results.Json(new { state = "SECOND_FACTOR_REQUIRED", oneTimeToken });
		});

		app.MapPost("/rest/login/2fa", (SecondFactorRequest request) =>
		{
			var user = users.FirstOrDefault(u => u.Username == request.Username && u.TwoFactorSecret != null);
			if (user == null || !oneTimeTokens.TryRemove(new KeyValuePair<string, string>(user.Username, request.OneTimeToken)))
			{
				return Unauthorized("Invalid one-time token");
			}
			return new Totp(Base32Encoding.ToBytes(user.TwoFactorSecret)).VerifyTotp(request.Key, out _)
				? LoggedIn(user.Username)
				: Unauthorized("Invalid 2FA key");
		});

		return app;
	}

	public class User
	{
		public string Username { get; set; } = string.Empty;
		public string Password { get; set; } = string.Empty;
		public string? TwoFactorSecret { get; set; }
		public bool TwoFactorSetUp { get; set; } = true;
	}

	public record LoginRequest(string Username, string Password, string Source);

	public record SecondFactorRequest(string Username, string OneTimeToken, string Key);
}
