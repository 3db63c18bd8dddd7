/*
 * Carries the status and message parsed from a failed login response.
 */
namespace SelveVan.Fe2.Connector.WebApi.Models;

internal class ErrorResponse
{
	public int Status { get; set; }
	public string Message { get; set; } = string.Empty;
}
