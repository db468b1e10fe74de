using Obdenix.HUB.Setup.Models;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// Checks an install plan before anything on the system is touched; each problem is one line of
/// the failure page.
/// </summary>
internal static class InstallInfoValidator
{
    public static List<string> Validate(InstallInfo plan)
    {
        var errors = new List<string>();
        if (!plan.HasAnyComponent)
        {
            errors.Add("Nothing to install or configure was selected.");
            return errors;
        }

        if ((plan.InstallHub || plan.ConfigureHubService) && string.IsNullOrWhiteSpace(plan.InstallPath))
            errors.Add("No installation folder was chosen for the Obdenix Hub.");
        if ((plan.InstallApi || plan.ConfigureApiService) && string.IsNullOrWhiteSpace(plan.ApiInstallPath))
            errors.Add("No installation folder was chosen for the Public API.");

        if (plan.ConfigureHubService) CheckEndpoints("Obdenix Hub", plan.HubHttpPort, plan.HubHttps, errors);
        if (plan.ConfigureApiService) CheckEndpoints("Public API", plan.ApiHttpPort, plan.ApiHttps, errors);

        if (plan.ConfigureDatabase)
        {
            if (plan.Database == null)
                errors.Add("The database step is selected but no database details were given.");
            else if (string.IsNullOrWhiteSpace(plan.Database.Server) || string.IsNullOrWhiteSpace(plan.Database.Name))
                errors.Add("The database server and database name are required.");
        }

        return errors;
    }

    private static void CheckEndpoints(string product, string httpPort, HttpsBindingInfo https, List<string> errors)
    {
        if (!IsPort(httpPort)) errors.Add($"The HTTP port of the {product} must be a number from 1 to 65535.");
        if (https == null) return;
        if (!IsPort(https.Port)) errors.Add($"The HTTPS port of the {product} must be a number from 1 to 65535.");
        else if (https.Port == httpPort) errors.Add($"The {product} cannot use port {httpPort} for both HTTP and HTTPS.");
        if (!https.KeepExisting && string.IsNullOrWhiteSpace(https.PfxPath) && string.IsNullOrWhiteSpace(https.Subject))
            errors.Add($"HTTPS is enabled for the {product} but no certificate was chosen.");
    }

    private static bool IsPort(string value) => int.TryParse(value, out var port) && port is > 0 and <= 65535;
}
