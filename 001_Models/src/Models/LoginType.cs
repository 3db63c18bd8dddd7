namespace SelveVan.Fe2.Connector.WebApi.Models;

/// <summary>
/// Specifies the type of login. Currently, only Web is supported.
/// </summary>
public enum LoginType
{
	/// <summary>
	/// Web login.
	/// </summary>
	Web = 0
}
