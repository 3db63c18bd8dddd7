namespace SelveVan.Fe2.Connector.WebApi.Models
{
	/// <summary>
	/// Represents the login details for accessing the Fe2 web API.
	/// </summary>
	public class LoginDetails
	{
		/// <summary>
		/// Gets or sets the URL of the Fe2 web API.
		/// </summary>
		public string Url { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the username for logging in to the Fe2 web API.
		/// </summary>
		public string Username { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the password for logging in to the Fe2 web API.
		/// </summary>
		public string Password { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the 2FA secret for logging in to the Fe2 web API. If 2FA is not enabled, this should be null.
		/// </summary>
		public string? TwoFactorSecret { get; set; }
		
		/// <summary>
		/// Gets or sets the type of login. Currently, only <see cref="LoginType.Web"/> is supported. 
		/// Intended for future use, if the Fe2 supports other additional login types.
		/// </summary>
		public LoginType Type { get; set; }
	}
}
