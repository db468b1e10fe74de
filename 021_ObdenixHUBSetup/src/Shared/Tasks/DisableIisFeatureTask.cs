using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Shared.Tasks;

/// <summary>
/// Runs <c>dism.exe /online /disable-feature /featurename:&lt;Name&gt; /norestart</c>
/// once for each known IIS feature.
///
/// Each dism call has its own time limit. A timeout, a non-zero exit code and an
/// exception are all best-effort: the failure is reported and the next feature
/// is tried.
/// </summary>
public class DisableIisFeatureTask : ISetupTask
{
    /// <summary>Upper bound for a single dism call.</summary>
    private static readonly TimeSpan FeatureTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Order runs from management tools and sub-features up to the role itself, so the parent
    /// features come last after their children are already off.
    /// </summary>
    private static readonly string[] Features =
    [
        "IIS-ManagementConsole",            // IIS Management Console
        "IIS-WebServerManagementTools",     // Web Management Tools
        "IIS-HttpCompressionStatic",        // Static Content Compression
        "IIS-Performance",                  // Performance
        "IIS-HttpLogging",                  // HTTP Logging
        "IIS-HealthAndDiagnostics",         // Health and Diagnostics
        "IIS-HttpErrors",                   // HTTP Errors
        "IIS-StaticContent",                // Static Content
        "IIS-RequestFiltering",             // Request Filtering
        "IIS-Security",                     // Security
        "IIS-CommonHttpFeatures",           // Common HTTP Features
        "IIS-WebServer",                    // World Wide Web Services
        "IIS-WebServerRole",                // Web Server (IIS)
    ];

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Counts features dism refused; the summary compares it with Features.Length to tell none,
        // some and all apart.
        var failed = 0;
        foreach (var feature in Features)
        {
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report(new TaskProgress { Message = $"Disabling IIS feature {feature}..." });
            // A false result only counts the failure; the loop never stops early, so one stuck
            // feature does not keep the rest enabled.
            if (!await RunDismAsync($"/online /disable-feature /featurename:{feature} /norestart",
                    feature, progress, cancellationToken).ConfigureAwait(false))
            {
                failed++;
            }
        }

        progress?.Report(new TaskProgress
        {
            Message = failed == 0
                ? "Disabled the IIS Windows feature. A reboot may be required to finish removing the role."
                : failed == Features.Length
                    ? $"Could not disable the IIS Windows feature — all {Features.Length} features refused (see above). IIS is unchanged."
                    : $"Disabled the IIS Windows feature except for {failed} of {Features.Length} features (see above). A reboot may be required to finish removing the role.",
        });
    }

    private static async Task<bool> RunDismAsync(string args, string feature,
        IProgress<TaskProgress>? progress, CancellationToken cancellationToken)
    {
        // Linked so the caller's cancellation still stops dism, while CancelAfter adds the
        // per-feature limit on top.
        using var attempt = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        attempt.CancelAfter(FeatureTimeout);
        try
        {
            var result = await ProcessRunner.ExecuteAsync("dism.exe", args, null, attempt.Token)
                .ConfigureAwait(false);
            if (result.ExitCode != 0)
            {
                progress?.Report(new TaskProgress
                {
                    Message = $"Could not disable IIS feature {feature} (dism exit code {result.ExitCode})" +
                              $"{FirstLine(result.StandardError)} — the feature stays enabled.",
                });
                return false;
            }

            return true;
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            progress?.Report(new TaskProgress
            {
                Message = $"dism did not answer within {FeatureTimeout.TotalMinutes:0} minutes for IIS feature {feature} and was stopped — the feature stays enabled.",
            });
            return false;
        }
        catch (OperationCanceledException)
        {
            // Caller cancellation must propagate, otherwise the generic handler below would
            // swallow it as a feature failure.
            throw;
        }
        catch (Exception ex)
        {
            progress?.Report(new TaskProgress
            {
                Message = $"Could not disable IIS feature {feature} ({ex.GetType().Name}: {ex.Message}) — " +
                          $"the feature stays enabled.",
            });
            return false;
        }
    }

    /// <summary>First non-empty line of <paramref name="text"/> prefixed with ": ", or
    /// empty when there is none.</summary>
    private static string FirstLine(string text)
    {
        // Null or blank stderr yields empty so the message reads "(dism exit code N) — the feature
        // stays enabled" without a dangling colon.
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;
        foreach (var line in text.Split('\n'))
        {
            var trimmed = line.Trim();
            if (trimmed.Length > 0) return ": " + trimmed;
        }

        return string.Empty;
    }
}
