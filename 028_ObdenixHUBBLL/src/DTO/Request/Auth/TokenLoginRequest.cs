/*
 * Credentials for a token login, where [Required] on both fields makes model validation reject
 * either one if it is missing.
 */
using System.ComponentModel.DataAnnotations;

namespace Obdenix.HUB.BLL.DTO.Request.Auth;

public class TokenLoginRequest
{
    [Required]
    public string UserName { get; set; }

    [Required]
    public string UserPassword { get; set; }
}
