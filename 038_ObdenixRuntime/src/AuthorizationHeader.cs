/*
 * Splits an Authorization header value on spaces into a scheme and a parameter, for example "Basic
 * abc" into "Basic" and "abc"; the private constructor leaves Parse as the only way to build one.
 */
namespace Obdenix.Runtime;

internal class AuthorizationHeader
{
    public string Scheme { get; set; }
    public string Parameter { get; set; }

    private AuthorizationHeader()
    {
    }

    public static AuthorizationHeader Parse(string headerValue)
    {
        var parts = headerValue.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // Runs of spaces are dropped as empty entries, so exactly two tokens must remain; "Basic"
        // alone or "Basic a b" both throw.
        if (parts.Length != 2)
        {
            throw new InvalidOperationException("Authorization header is not valid.");
        }

        return new AuthorizationHeader
        {
            Scheme = parts[0].Trim(),
            Parameter = parts[1].Trim()
        };
    }
}
