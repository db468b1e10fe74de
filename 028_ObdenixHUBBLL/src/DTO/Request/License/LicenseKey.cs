/*
 * Wraps a license key as a single string value.
 */
namespace Obdenix.HUB.BLL.DTO.Request.License;

public class LicenseKey
{
	public string Value { get; set; }
}
