/*
 * Tells whether an instance access code is enabled, plus the code.
 */
namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

public class WebRuntimeInstanceAccessResponse
{
    public bool Enabled { get; set; }

    public string Code { get; set; }
}
