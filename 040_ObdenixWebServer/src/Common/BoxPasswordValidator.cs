using Obdenix.HUB.Common.Helpers;

namespace Obdenix.Common.Helpers;

/// <summary>
/// The box's password rule, which the hub's PasswordHelper holds: at least 12 characters with a
/// lower and an upper case letter, a digit and a special character.
/// </summary>
public static class BoxPasswordValidator
{
    public static PasswordHelper.ValidationResult Validate(string password, bool isWebApp)
    {
        return PasswordHelper.ValidatePassword(password);
    }
}
