using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obdenix.Configurator.Services;

/// <summary>
/// Hides the secrets of a settings file for display: the string value of every key whose name
/// speaks of a password, secret or key, and the password part of connection strings.
/// </summary>
public static class SecretMask
{
    public const string Mask8 = "••••••••";
    private static readonly string[] SecretWords = { "password", "pwd", "secret", "apikey", "token" };
    private static readonly Regex ConnectionPassword = new(@"((?:Password|Pwd)\s*=\s*)([^;""]*)", RegexOptions.IgnoreCase);

    public static string Mask(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
        var result = new StringBuilder();
        int copied = 0;
        string lastName = null;
        foreach (var token in JsonSyntax.Tokenize(text))
        {
            if (token.Kind == JsonTokenKind.PropertyName)
            {
                lastName = text.Substring(token.Start, token.Length).Trim('"');
                continue;
            }
            if (token.Kind is JsonTokenKind.Punctuation or JsonTokenKind.Plain or JsonTokenKind.Comment) continue;
            // Only the value right after a property name belongs to it.
            string name = lastName;
            lastName = null;
            if (token.Kind != JsonTokenKind.String || name == null) continue;

            string value = text.Substring(token.Start, token.Length);
            string masked = SecretWords.Any(w => name.Contains(w, StringComparison.OrdinalIgnoreCase))
                ? "\"" + Mask8 + "\""
                : ConnectionPassword.Replace(value, m => m.Groups[1].Value + Mask8);
            if (masked == value) continue;
            result.Append(text, copied, token.Start - copied).Append(masked);
            copied = token.Start + token.Length;
        }
        return result.Append(text, copied, text.Length - copied).ToString();
    }
}
