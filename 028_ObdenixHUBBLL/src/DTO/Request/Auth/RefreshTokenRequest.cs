/*
 * Request body for a refresh-token call, where [Required] makes model validation reject a missing
 * token.
 */
using System.ComponentModel.DataAnnotations;

namespace Obdenix.HUB.BLL.DTO.Request.Auth;

public class RefreshTokenRequest
{
    [Required]
    public string RefreshToken { get; set; }
}
