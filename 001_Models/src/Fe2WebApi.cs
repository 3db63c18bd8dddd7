using SelveVan.Fe2.Connector.WebApi.Models;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtpNet;

namespace SelveVan.Fe2.Connector.WebApi;

/// <summary>
/// Client for the FE2 REST login. Tokens and the authenticated HttpClient exist only after
/// LoginAsync succeeds.
/// </summary>
public class Fe2WebApi
{
	private readonly LoginDetails _loginDetails;
	private CookieContainer? _cookieContainer;
	private HttpClient? _client;
	
	private const string mediaTypeJson = "application/json";
	private readonly ILogger _logger;

	/// <summary>
	/// Gets the current access token, if a login has already been performed.
	/// NOTE: This property is obsolete, use <see cref="AccessToken"/> instead.
	/// </summary>
	[Obsolete("Use AccessToken property instead")]
	public string? JWT => AccessToken;

	/// <summary>
	/// Gets the current access token, if a login has already been performed.
	/// </summary>
	public string? AccessToken { get; private set; }
	
	/// <summary>
	/// Gets the expiration date of the access token, if a login has already been performed.
	/// </summary>
	public DateTime? AccessTokenExpiration { get; private set; }
	
	/// <summary>
	/// Gets the current refresh token, if a login has already been performed and the FE2 version is recent enough to support refresh tokens (2.39+).
	/// </summary>
	public string? RefreshToken { get; private set; }
	
	/// <summary>
	/// Gets the expiration date of the refresh token, if a login has already been performed. If not set, the FE2 version likely doesn't support refresh tokens (2.39+).
	/// </summary>
	public DateTime? RefreshTokenExpiration { get; private set; }

	public Fe2WebApi(LoginDetails loginDetails, ILogger? logger = null)
	{
		_logger = logger ?? NullLogger.Instance;
		// Validating here lets LoginAsync assume Url is an absolute http(s) URI and that the
		// username and password are non-empty.
		var validationResult = _loginDetailsValidator.Validate(loginDetails);
		if (!validationResult.IsValid)
		{
			var validationErrors = string.Join("; ", validationResult.Errors.Select(error => error.PropertyName + ": " + error.ErrorMessage));
			throw new ArgumentException("Invalid login details: " + validationErrors, nameof(loginDetails));
		}

		_loginDetails = loginDetails;
	}

	/// <summary>
	/// Validates the provided login details and returns a dictionary of property names and their corresponding error messages if there are any validation errors.
	/// </summary>
	/// <param name="loginDetails">The login details to validate.</param>
	/// <returns>A dictionary where the keys are property names and the values are error messages. Empty if validation passed.</returns>
	public static Dictionary<string, string> GetValidationErrorsPerProperty(LoginDetails loginDetails)
	{
		// FluentValidation can report several errors for one property, for example an empty Url
		// that also fails the prefix check.
		var validationErrors = _loginDetailsValidator.Validate(loginDetails).Errors;

		// DistinctBy keeps only the first error per property, so ToDictionary never throws on a
		// duplicate key.
		return validationErrors
			.DistinctBy(x => x.PropertyName)
			.ToDictionary(x => x.PropertyName, x => x.ErrorMessage);
	}

	private static readonly LoginDetailsValidator _loginDetailsValidator = new();

	/// <summary>
	/// Performs a login operation with the FE2 REST API and retrieves the necessary tokens. Preferably uses cookies, but falls back to JWT in the headers if cookies are not supported by the FE2 version.
	/// </summary>
	/// <returns>
	/// A Task representing the asynchronous operation.
	/// </returns>
	/// <exception cref="InvalidOperationException">
	/// If the login fails or if the token parsing fails.
	/// </exception>
	public async Task LoginAsync()
	{
		// Every login builds a fresh cookie container and client, so cookies or the JWT header
		// from an earlier login are not carried over.
		_cookieContainer = new CookieContainer();
		var handler = new HttpClientHandler { CookieContainer = _cookieContainer };
		_client = new HttpClient(handler) { BaseAddress = new Uri(_loginDetails.Url) };
		
		// POST /rest/login HTTP/1.1
		// Host: {_loginDetails.Url}
		// Content-Type: application/json
		//
		// { 
		//   "username": "{_loginDetails.Username}", 
		//   "password": "{_loginDetails.Password}", 
		//   "source": "WEB" 
		// }
		var response = await _client.PostAsync("rest/login", new StringContent(
			JsonConvert.SerializeObject(new { username = _loginDetails.Username, password = _loginDetails.Password, source = "WEB" }), System.Text.Encoding.UTF8, mediaTypeJson));

		var responseString = await response.Content.ReadAsStringAsync();

		if (!response.IsSuccessStatusCode)
		{
			// The message holds the server's message and status when the body parses as
			// ErrorResponse, otherwise the raw body.
			throw new InvalidOperationException(TryParsingErrorResponse(responseString));
		}

		// JToken.Parse throws a JsonReaderException, not InvalidOperationException, when the body
		// is not JSON.
		var jsonToken = JToken.Parse(responseString);
		if (!jsonToken.Type.Equals(JTokenType.Object))
		{
			throw new InvalidOperationException($"Unexpected response format: {jsonToken}");
		}

		var rootObject = (JObject)jsonToken;

		if (!rootObject.ContainsKey("state"))
		{
			throw new InvalidOperationException($"Missing key \"state\": {rootObject}");
		}

		var state = rootObject["state"]?.Value<string>();

		if (state == null)
		{
			throw new InvalidOperationException($"Reading string from key \"state\" failed: {rootObject}");
		}

		switch (state)
		{
			case "OK":
				SaveTokenFromResponse(rootObject);
				return;
			// The server will not accept a TOTP code until 2FA has been set up once interactively.
			case "FIRST_SECOND_FACTOR_LOGIN":
				throw new InvalidOperationException(
					$"2FA has not yet been set up for user {_loginDetails.Username}, please set up initially via the web interface first");
			case "SECOND_FACTOR_REQUIRED":
				if (!rootObject.ContainsKey("oneTimeToken"))
				{
					throw new InvalidOperationException($"Missing key \"oneTimeToken\": {rootObject}");
				}

				var oneTimeToken = rootObject["oneTimeToken"]?.Value<string>();

				if (oneTimeToken == null)
				{
					throw new InvalidOperationException($"Reading string from key \"oneTimeToken\" failed: {rootObject}");
				}
				
				if (_loginDetails.TwoFactorSecret == null)
				{
					throw new InvalidOperationException(
						$"2FA is enabled in FE2, please provide 2FA secret for user {_loginDetails.Username}");
				}

				var secretKey = Base32Encoding.ToBytes(_loginDetails.TwoFactorSecret);
				var totp = new Totp(secretKey);

				// A code with one second or less left could expire in transit. Waiting 1.1 s moves
				// into the next time step, so a fresh code is sent.
				if (totp.RemainingSeconds() <= 1)
				{
					await Task.Delay(1100); // wait until new code is generated
				}

				var key = totp.ComputeTotp();

				
				// POST /rest/login/2fa HTTP/1.1
				// Host: {_loginDetails.Url}
				// Content-Type: application/json
				//
				// { 
				//   "username": "{_loginDetails.Username}", 
				//   "oneTimeToken": "{oneTimeToken}", 
				//   "key": "{key}" 
				// }
				response = await _client.PostAsync("rest/login/2fa", new StringContent(
					JsonConvert.SerializeObject(new { username = _loginDetails.Username, oneTimeToken, key }), System.Text.Encoding.UTF8, mediaTypeJson));

				responseString = await response.Content.ReadAsStringAsync();

				if (!response.IsSuccessStatusCode)
				{
					throw new InvalidOperationException(TryParsingErrorResponse(responseString));
				}

				// This response is not checked for "state". A missing "token" fails in
				// SaveTokenFromResponse instead.
				jsonToken = JToken.Parse(responseString);
				if (!jsonToken.Type.Equals(JTokenType.Object))
				{
					throw new InvalidOperationException($"Unexpected response format: {jsonToken}");
				}

				rootObject = (JObject)jsonToken;

				SaveTokenFromResponse(rootObject);
				break;
			default:

				throw new InvalidOperationException($"Login failed due to unknown reason: {rootObject}");
		}
	}

	private void SaveTokenFromResponse(JObject rootObject)
	{
		if (!rootObject.ContainsKey("token"))
		{
			throw new InvalidOperationException($"Missing key \"token\": {rootObject}");
		}

		var jwt = rootObject["token"]?.Value<string>();

		if (jwt == null)
		{
			throw new InvalidOperationException($"Reading string from key \"token\" failed: {rootObject}");
		}

		// ReadJwtToken only decodes the token and does not check its signature. ValidTo comes from
		// the exp claim, in UTC.
		var tokenHandler = new JwtSecurityTokenHandler();
		AccessToken = jwt;
		AccessTokenExpiration = tokenHandler.ReadJwtToken(jwt).ValidTo;
		_logger.LogDebug("Access token valid until {expiration}", AccessTokenExpiration);

		// younger FE2 Versions (>= 2.39) also deliver a refresh token and use cookies
		// for the web frontend. this is the preferred way of authentication, so we'll be using
		// that if a refresh token is available.
		if (rootObject.ContainsKey("refreshToken"))
		{
			_logger.LogInformation("FE2 version >= 2.39 detected, using cookie-based authentication");

			var refreshJwt = rootObject["refreshToken"]?.Value<string>();

			if (refreshJwt == null)
			{
				throw new InvalidOperationException($"Reading string from key \"refreshToken\" failed: {rootObject}");
			}

			RefreshToken = refreshJwt;
			RefreshTokenExpiration = tokenHandler.ReadJwtToken(refreshJwt).ValidTo;
			_logger.LogDebug("Refresh token valid until {expiration}", RefreshTokenExpiration);

			var cookie = new Cookie("access_token", jwt, "/") { HttpOnly = true };
			// With this path, the refresh token is only sent to the refresh endpoint and not on
			// every request.
			var refreshCookie = new Cookie("refresh_token", refreshJwt, "/rest/login/refresh") { HttpOnly = true };

			// The client was set in LoginAsync before this method is reached, so the
			// null-forgiving operators hold on this path.
			_cookieContainer?.Add(_client!.BaseAddress!, cookie);
			_cookieContainer?.Add(_client.BaseAddress!, refreshCookie);
		}
		else
		{
			_logger.LogInformation("FE2 version <= 2.38 detected, using JWT-based authentication");
			// The header is added only once because the client is new on each login.
			_client?.DefaultRequestHeaders.Add("JWT", jwt);
		}
		
		_logger.LogInformation("Login successful");
	}

	private static string TryParsingErrorResponse(string jsonString)
	{
		try
		{
			// A body of "null" deserializes to null. The throw sends it to the raw-body fallback
			// like any other parse failure.
			var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(jsonString) ?? throw new InvalidOperationException();
			return $"{errorResponse.Message} [{errorResponse.Status}]";
		}
		catch
		{
			return jsonString;
		}
	}
}
