using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Obdenix.HUB.Core;

/// <summary>
/// Gatekeeper for the Windows single sign-on, switched on through
/// <c>SiteSettings:WindowsSsoEnabled</c> in the configuration.
/// </summary>
public static class WindowsSsoSettings
{
    private const string EnabledKey = "SiteSettings:WindowsSsoEnabled";

    /// <summary>
    /// True only when the feature has been switched on in the configuration.
    ///
    /// Anything that does not parse as an explicit <c>true</c> - a missing key, an
    /// empty string, <c>false</c> or a typo - counts as switched off.
    /// </summary>
    public static bool IsEnabled(IConfiguration configuration)
    {
        // A null configuration counts as switched off. bool.TryParse ignores case and surrounding
        // whitespace, so " TRUE " enables the feature, while "1" or "yes" do not.
        string value = configuration?[EnabledKey];
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        return bool.TryParse(value, out bool enabled) && enabled;
    }

    /// <summary>
    /// True only when the Negotiate (Windows Integrated Authentication) scheme is
    /// registered, i.e. <c>AddNegotiate()</c> actually ran.
    /// </summary>
    public static async Task<bool> IsAvailableAsync(HttpContext httpContext)
    {
        // This checks only that the scheme is registered, not that the request is authenticated. A
        // null context or a missing provider gives false.
        IAuthenticationSchemeProvider schemeProvider = httpContext?.RequestServices?
            .GetService<IAuthenticationSchemeProvider>();
        if (schemeProvider is null)
        {
            return false;
        }

        AuthenticationScheme scheme = await schemeProvider.GetSchemeAsync(NegotiateDefaults.AuthenticationScheme);
        return scheme is not null;
    }
}
