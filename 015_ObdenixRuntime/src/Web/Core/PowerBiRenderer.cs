/*
 * Turns one Power BI tile from an XML page definition into embeddable HTML. RenderHtmlAsync finds
 * the tile element by ID, resolves its Power BI connection, exchanges the stored refresh token for
 * an access token, and fills placeholders in an embedded HTML template with tile attributes. The
 * token exchange can rotate the connection's stored refresh token as a side effect. Any failure
 * along the way becomes an HTML error page instead of an exception.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Web.Core;

public static partial class PowerBiRenderer
{
    /// <summary>
    /// Sent as the "resource" form field so the issued access token targets the Power BI API.
    /// </summary>
    private const string PowerBiApiUrl = "https://analysis.windows.net/powerbi/api";
    /// <summary>
    /// Manifest resource name of the HTML template whose #NAME# placeholders BuildEmbedHtmlAsync
    /// replaces.
    /// </summary>
    private const string PowerBiResourceName = "Obdenix.Runtime.Web.PowerBI.html";

    /// <summary>
    /// Lazily matches the " in path:line N" fragments that Exception.ToString adds to stack frames,
    /// so BuildErrorHtml can drop them.
    /// </summary>
    [GeneratedRegex(@" in .+?:line \d+")]
    private static partial Regex StackFileInfoRegex();

    public static async Task<string> RenderHtmlAsync(XElement definition, string controlId, CancellationToken cancellationToken)
    {
        // Every exception, including cancellation and the MessageExceptions thrown below, is
        // caught, so callers always get an HTML string.
        try
        {
            var html = await BuildEmbedHtmlAsync(definition, controlId, cancellationToken);
            return html;
        }
        catch (Exception ex)
        {
            var errorHtml = BuildErrorHtml(ex);
            return errorHtml;
        }
    }

    private static async Task<string> BuildEmbedHtmlAsync(XElement definition, string controlId, CancellationToken cancellationToken)
    {
        var elements = definition.Descendants();
        // Matches on local name, so any XML namespace is ignored; with duplicate IDs the first
        // tile in document order wins.
        var element = elements.FirstOrDefault(e =>
            e.Name.LocalName.Equals("ObdenixPowerBiTile", StringComparison.Ordinal)
            && string.Equals((string?) e.Attribute("ID"), controlId, StringComparison.Ordinal));

        if (element == null)
        {
            throw new MessageException("Power BI tile not found.");
        }

        // A missing ConnectionId becomes an empty lookup key, and a connection of another type
        // fails the cast, both ending in the same error.
        var connectionId = (string?) element.Attribute("ConnectionId") ?? string.Empty;
        var connection = RuntimeApplication.Current?.ConnectionCollection?[connectionId] as MicrosoftPowerBIConnection;
        if (connection == null)
        {
            throw new MessageException("No Power BI connection set.");
        }

        // This call may overwrite connection.AuthToken with a newer refresh token.
        var accessToken = await GetAccessTokenAsync(connection, cancellationToken);
        if (string.IsNullOrEmpty(accessToken))
        {
            throw new MessageException("Could not receive Power BI access token.");
        }

        var reportFilter = (string?) element.Attribute("ReportFilter");
        // An absent or empty filter becomes an empty JSON array.
        var reportFilterValue = string.IsNullOrEmpty(reportFilter) ? "[]" : reportFilter;

        var template = ReadTemplate();
        template = template.Replace("#DASHBOARDID#", (string?) element.Attribute("DashboardId") ?? string.Empty);
        template = template.Replace("#TILEID#", (string?) element.Attribute("TileId") ?? string.Empty);
        template = template.Replace("#REPORTID#", (string?) element.Attribute("ReportId") ?? string.Empty);
        template = template.Replace("#ACCESSTOKEN#", accessToken);
        template = template.Replace("#REPORTSETTINGS#", (string?) element.Attribute("ReportSettings") ?? string.Empty);
        template = template.Replace("#REPORTFILTER#", reportFilterValue);
        template = template.Replace("#GROUPID#", (string?) element.Attribute("GroupId") ?? string.Empty);
        // Width is reduced by 10 after parsing, e.g. Width="500.7" gives 490.7, truncated to
        // "490"; a missing Height gives "400".
        template = template.Replace("#HEIGHT#", ReadSize(element, "Height", 400));
        template = template.Replace("#WIDTH#", ReadSize(element, "Width", 500, -10));
        return template;
    }

    private static string ReadSize(XElement element, string attribute, double fallback, double offset = 0)
    {
        var raw = (string?) element.Attribute(attribute);
        // Invariant culture means "12.5" parses while "12,5" fails and falls back to the default.
        var number = double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : fallback;

        return ((int) (number + offset)).ToString(CultureInfo.InvariantCulture);
    }

    private static string ReadTemplate()
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        // A missing resource raises MessageException, which RenderHtmlAsync turns into the error
        // page.
        using var resourceStream = assembly.GetManifestResourceStream(PowerBiResourceName)
            ?? throw new MessageException("Power BI template resource not found.");
        using var reader = new StreamReader(resourceStream);
        return reader.ReadToEnd();
    }

    private static async Task<string> GetAccessTokenAsync(MicrosoftPowerBIConnection connection, CancellationToken cancellationToken)
    {
        // For multitenant connections fixed strings are used instead of the connection's own
        // tenant and client IDs.
        var tenantId = connection.TenantType == MicrosoftGraphTenant.Multitenant
            ? "YOUR_TENANT_ID"
            : connection.TenantID;

        var clientId = connection.TenantType == MicrosoftGraphTenant.Multitenant
            ? "YOUR_CLIENT_ID"
            : connection.ClientID;

        using var client = new HttpClient
        {
            BaseAddress = new Uri("https://login.windows.net")
        };

        // OAuth refresh-token grant; the response carries the access token and possibly a rotated
        // refresh token.
        var form = new FormUrlEncodedContent([
            new KeyValuePair<string, string>("grant_type", "refresh_token"),
            new KeyValuePair<string, string>("scope", "openid"),
            new KeyValuePair<string, string>("resource", PowerBiApiUrl),
            new KeyValuePair<string, string>("client_id", clientId),
            new KeyValuePair<string, string>("refresh_token", connection.AuthToken)
        ]);

        // The relative path is resolved against BaseAddress, giving
        // login.windows.net/{tenant}/oauth2/token.
        var response = await client.PostAsync($"{tenantId}/oauth2/token", form, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new MessageException($"Could not receive Power BI access token: {response.StatusCode}.");
        }

        var content = await response.Content.ReadAsStringAsync(cancellationToken);
        var tokenObject = JObject.Parse(content);

        // The old refresh token is kept when the response omits a new one.
        var refreshToken = tokenObject.Value<string>("refresh_token");
        if (!string.IsNullOrEmpty(refreshToken))
        {
            connection.AuthToken = refreshToken;
        }

        // A missing access_token yields an empty string, which BuildEmbedHtmlAsync reports as a
        // failure.
        return tokenObject.Value<string>("access_token") ?? string.Empty;
    }

    private static string BuildErrorHtml(Exception exception)
    {
        // Stack file info is stripped first and the text is then HTML-encoded so it displays
        // literally.
        var message = System.Net.WebUtility.HtmlEncode(StackFileInfoRegex().Replace(exception.ToString(), string.Empty));
        return "<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\"/><title></title></head><body>\r\n\r\n"
               + message
               + "\r\n\r\n</body></html>";
    }

}
