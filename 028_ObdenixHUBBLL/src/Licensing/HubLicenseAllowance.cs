/*
 * Compares license limits with current usage for three resources: Hub Flows, Obdenix LINK screens
 * and Obdenix LINK users. It builds a LicenseOverrunResult holding the allowed count, the count in
 * use, an over-limit flag and a readable warning for each resource that is exceeded. The three
 * static predicates hold the comparison rules, and EvaluateAsync applies them to counts read from
 * the database.
 */
using Obdenix.HUB.BLL.DTO.Response.Licensing;
using Obdenix.HUB.BLL.Services;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Licensing;

public static class HubLicenseAllowance
{
    /// <summary>
    /// int.MaxValue means unlimited flows. For example, 5 licensed with 6 in use is over, 5 with 5
    /// is not, and int.MaxValue is never over.
    /// </summary>
    public static bool IsOverHubFlowAllowance(int licensedFlows, int flowsInUse)
        => licensedFlows != int.MaxValue && flowsInUse > licensedFlows;

    /// <summary>
    /// Only strictly greater is over; this check and the user check have no unlimited value.
    /// </summary>
    public static bool IsOverObdenixLinkAllowance(int licensedLinks, int linksInUse)
        => linksInUse > licensedLinks;

    public static bool IsOverObdenixLinkUserAllowance(int licensedUsers, int usersInUse)
        => usersInUse > licensedUsers;

    public static async Task<LicenseOverrunResult> EvaluateAsync(IObdenixHUBDatabase? database, LicenseInfo? license)
    {
        var result = new LicenseOverrunResult();

        // Without a database or a license, the result is returned without any counts, flags or
        // warnings set by this method.
        if (database is null || license is null)
        {
            return result;
        }

        // The three counts are awaited one after another because they use the same database
        // instance.
        var flowsInUse = await database.HubFlowRepository.CountFlowsAsync().ConfigureAwait(false);
        var linksInUse = await database.WebRuntimeDeviceRepository.CountLicensedAsync().ConfigureAwait(false);
        var usersInUse = await database.Users.CountObdenixLinkLicensedAsync().ConfigureAwait(false);

        result.HubFlowsAllowed = license.HubFlows;
        result.HubFlowsInUse = flowsInUse;
        result.IsOverHubFlowAllowance = IsOverHubFlowAllowance(license.HubFlows, flowsInUse);

        result.ObdenixLinksAllowed = license.ObdenixLinks;
        result.ObdenixLinksInUse = linksInUse;
        result.IsOverObdenixLinkAllowance = IsOverObdenixLinkAllowance(license.ObdenixLinks, linksInUse);

        result.ObdenixLinkUsersAllowed = license.ObdenixLinkUsers;
        result.ObdenixLinkUsersInUse = usersInUse;
        result.IsOverObdenixLinkUserAllowance = IsOverObdenixLinkUserAllowance(license.ObdenixLinkUsers, usersInUse);

        // Each warning states that nothing is stopped and that only new uploads or licenses are
        // refused until usage is back within the limit.
        if (result.IsOverHubFlowAllowance)
        {
            result.Warnings.Add(
                $"This Hub runs {flowsInUse} Hub Flows, but its {license.LicenseType} license covers " +
                $"{license.HubFlows}. No flow is stopped - the next flow project upload is refused until the " +
                "total is back within the allowance or the license is upgraded.");
        }

        if (result.IsOverObdenixLinkAllowance)
        {
            result.Warnings.Add(
                $"{linksInUse} screens hold a Obdenix LINK license, but this Hub's {license.LicenseType} " +
                $"license grants {license.ObdenixLinks}. No screen is switched off - no further screen can " +
                "be licensed until one is freed up or the license is upgraded.");
        }

        if (result.IsOverObdenixLinkUserAllowance)
        {
            result.Warnings.Add(
                $"{usersInUse} users hold a Obdenix LINK user license, but this Hub's {license.LicenseType} " +
                $"license grants {license.ObdenixLinkUsers}. Nobody is signed out - no further user can be " +
                "licensed until one is freed up or the license is upgraded.");
        }

        return result;
    }
}
