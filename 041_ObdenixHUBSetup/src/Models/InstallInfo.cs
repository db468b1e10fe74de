/*
 * A sealed record holds every install choice as init-only properties in one immutable value;
 * variants are made with `with` expressions, and two instances compare equal when all their
 * properties match. Strings default to empty rather than null and lists default to empty. The only
 * logic is HasAnyComponent, which reads seven of the flags.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.Setup.Models;

public sealed record InstallInfo
{
    public bool InstallHub { get; init; }
    public string InstallPath { get; init; } = string.Empty;
    public bool InstallNetHostingBundle { get; init; }
    public bool ConfigureHubService { get; init; }
    public bool InstallSqlExpress { get; init; }

    public bool InstallApi { get; init; }
    public string ApiInstallPath { get; init; } = string.Empty;
    public bool ConfigureApiService { get; init; }

    public string HubServiceName { get; init; } = string.Empty;
    public string ApiServiceName { get; init; } = string.Empty;

    public string HubMigrateFromPath { get; init; } = string.Empty;
    public string ApiMigrateFromPath { get; init; } = string.Empty;

    public string HubDataMigrateFromPath { get; init; } = string.Empty;
    public string HubDataPath { get; init; } = string.Empty;
    public bool RemoveOldFolders { get; init; }
    public bool InitializeHubDataDefaults { get; init; }

    /// <summary>
    /// The port is kept as a string, so nothing here checks that it is numeric or in range. Setting
    /// it does not set HubHttpPortExplicit, which must be assigned on its own.
    /// </summary>
    public string HubHttpPort { get; init; } = "20588";
    public bool HubHttpPortExplicit { get; init; }
    public HttpsBindingInfo? HubHttps { get; init; }
    public bool HubHttpsExplicit { get; init; }

    public string ApiHttpPort { get; init; } = "20688";
    public bool ApiHttpPortExplicit { get; init; }
    public HttpsBindingInfo? ApiHttps { get; init; }
    public bool ApiHttpsExplicit { get; init; }

    /// <summary>
    /// These two flags start true, unlike every other bool here, which defaults to false.
    /// </summary>
    public bool HubEndpointsFromIis { get; init; } = true;
    public bool ApiEndpointsFromIis { get; init; } = true;
    /// <summary>
    /// Empty collection expressions keep the lists non-null, but record equality compares them by
    /// reference, not by contents.
    /// </summary>
    public IReadOnlyList<IisEndpointChoice> HubIisEndpoints { get; init; } = [];
    public IReadOnlyList<IisEndpointChoice> ApiIisEndpoints { get; init; } = [];

    public string HubLegacyDiscoveryPath { get; init; } = string.Empty;
    public string ApiLegacyDiscoveryPath { get; init; } = string.Empty;
    public bool ConfigureFirewall { get; init; }
    public bool ConfigureDatabase { get; init; }
    public DatabaseInfo? Database { get; init; }

    public bool HubPresent { get; init; }
    public bool ApiPresent { get; init; }
    public string ApiConnectionString { get; init; } = string.Empty;

    public bool IsPrincipalContextTypeMachine { get; init; }
    public bool UserAuthModeExplicit { get; init; }

    public string HubInstallId { get; init; } = string.Empty;
    public string ApiInstallId { get; init; } = string.Empty;

    public bool ReuseExistingHubAppSettings { get; init; }
    public string ExistingHubAppSettingsPath { get; init; } = string.Empty;

    public bool ReuseExistingApiAppSettings { get; init; }
    public string ExistingApiAppSettingsPath { get; init; } = string.Empty;

    public string ProductName { get; init; } = "Obdenix Hub";

    public string ProductVersion { get; init; } = "0.0.0.0";

    public string ProductPublisher { get; init; } = "Obdenix GmbH";

    public string ProductWebSite { get; init; } = "https://www.obdenix.example";

    /// <summary>
    /// True if any one of these seven flags is set. ConfigureFirewall, RemoveOldFolders and
    /// InitializeHubDataDefaults do not count, so a record with only ConfigureFirewall set yields
    /// false.
    /// </summary>
    public bool HasAnyComponent =>
        InstallHub || InstallApi || InstallNetHostingBundle || ConfigureHubService || ConfigureApiService || InstallSqlExpress || ConfigureDatabase;
}
