namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Converts a label's embedded RTF into HTML fragments for the web player.
/// </summary>
internal static class RtfToHtml
{
    public static string Convert(byte[] rtfBytes)
    {
        // Null or empty input yields an empty string rather than an empty HTML fragment.
        if (rtfBytes == null || rtfBytes.Length == 0)
            return string.Empty;

        // Latin1 maps each byte to the character of the same value.
        var rtf = System.Text.Encoding.Latin1.GetString(rtfBytes);
        // The parser works on the decoded text, so any non-Latin1 characters must come from RTF
        // escapes.
        return new RtfParser(rtf).ToHtml();
    }
}
