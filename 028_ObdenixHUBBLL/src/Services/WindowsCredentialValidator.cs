using System.DirectoryServices.AccountManagement;

namespace Obdenix.HUB.BLL.Services;

/// <summary>
/// Validates Windows credentials against the domain or the local machine and reads
/// given/surname details when the principal exists.
/// </summary>
public static class WindowsCredentialValidator
{
    /// <summary>
    /// IsValid requires both a password check that passed (or was skipped) and an existing
    /// principal.
    /// </summary>
    public sealed class Result
    {
        public bool CredentialsValid { get; init; }
        public bool PrincipalFound { get; init; }
        public string? GivenName { get; init; }
        public string? Surname { get; init; }

        public bool IsValid => CredentialsValid && PrincipalFound;
    }

    /// <param name="checkPassword">
    /// When <c>false</c>, only <c>UserPrincipal.FindByIdentity</c> runs and the password is not checked.
    /// </param>
    public static Result Validate(string userName, string password, bool machineContext, bool checkPassword = true)
    {
        // Linux has no Windows account store: its local accounts stand in for the machine's.
        if (!OperatingSystem.IsWindows())
        {
            return LocalAccountValidator.Validate(userName, password, machineContext, checkPassword);
        }

        // Machine checks local accounts; Domain needs the host to reach a domain controller.
        var contextType = machineContext ? ContextType.Machine : ContextType.Domain;
        using var ctx = new PrincipalContext(contextType);

        // When checkPassword is false this is skipped and CredentialsValid is reported true even
        // though no password was tested.
        if (checkPassword && !ctx.ValidateCredentials(userName, password, ContextOptions.Negotiate))
        {
            return new Result { CredentialsValid = false, PrincipalFound = false };
        }

        var user = UserPrincipal.FindByIdentity(ctx, userName);
        if (user is null)
        {
            // Credentials passed but the principal lookup found nothing, so IsValid stays false.
            return new Result { CredentialsValid = true, PrincipalFound = false };
        }

        return new Result
        {
            CredentialsValid = true,
            PrincipalFound = true,
            GivenName = user.GivenName,
            Surname = user.Surname,
        };
    }
}
