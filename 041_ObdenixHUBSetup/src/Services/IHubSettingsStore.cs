/*
 * Declares an asynchronous settings store that callers dispose asynchronously. Settings are read
 * and upserted by name, and it also lists stored file names and flow application ids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Setup.Services;

internal interface IHubSettingsStore : IAsyncDisposable
{
    /// <summary>
    /// Found tells a missing setting apart from a stored one.
    /// </summary>
    Task<(bool Found, string Value)> ReadAsync(string settingName, CancellationToken cancellationToken);

    Task UpsertAsync(string settingName, string value, string settingType, string description,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<string>> ReadStoredFileNamesAsync(CancellationToken cancellationToken);

    Task<IReadOnlyList<string>> ReadFlowApplicationIdsAsync(CancellationToken cancellationToken);
}
