using System.Runtime.InteropServices;

namespace Obdenix.HUB.BLL.Services;

/// <summary>
/// The machine context of <see cref="WindowsCredentialValidator"/> where the Hub runs on Linux, which has no
/// Windows account store: the local accounts of /etc/passwd, their passwords checked against the hashes in
/// /etc/shadow with the system's crypt(3). A domain is not reached from here, so it finds no one.
/// </summary>
internal static class LocalAccountValidator
{
    private static readonly object CryptGate = new();

    [DllImport("libcrypt.so.1", EntryPoint = "crypt")]
    private static extern IntPtr Crypt(string key, string setting);

    public static WindowsCredentialValidator.Result Validate(string userName, string password, bool machineContext, bool checkPassword)
    {
        var account = machineContext ? FindEntry("/etc/passwd", userName) : null;
        if (checkPassword && (account == null || !PasswordMatches(userName, password)))
        {
            return new WindowsCredentialValidator.Result { CredentialsValid = false, PrincipalFound = false };
        }

        if (account == null)
        {
            return new WindowsCredentialValidator.Result { CredentialsValid = true, PrincipalFound = false };
        }

        // The GECOS field holds the full name: "Jane Doe,room,phone" gives Jane and Doe.
        var fullName = account.Length > 4 ? account[4].Split(',')[0].Trim() : "";
        var separator = fullName.IndexOf(' ');
        return new WindowsCredentialValidator.Result
        {
            CredentialsValid = true,
            PrincipalFound = true,
            GivenName = separator < 0 ? fullName : fullName[..separator],
            Surname = separator < 0 ? "" : fullName[(separator + 1)..],
        };
    }

    private static bool PasswordMatches(string userName, string password)
    {
        var hash = FindEntry("/etc/shadow", userName)?[1];
        // A locked or passwordless account ("*", "!...", "") takes no password.
        if (string.IsNullOrEmpty(hash) || hash.StartsWith('!') || hash.StartsWith('*') || password == null)
        {
            return false;
        }

        lock (CryptGate)
        {
            var result = Marshal.PtrToStringAnsi(Crypt(password, hash));
            return result == hash;
        }
    }

    private static string[] FindEntry(string file, string userName)
    {
        if (string.IsNullOrEmpty(userName) || !File.Exists(file))
        {
            return null;
        }

        return File.ReadLines(file)
            .Select(line => line.Split(':'))
            .FirstOrDefault(fields => fields.Length > 1 && string.Equals(fields[0], userName, StringComparison.Ordinal));
    }
}
