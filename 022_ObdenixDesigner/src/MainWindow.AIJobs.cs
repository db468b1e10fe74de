using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.CommandLine;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

/// <summary>
/// The AI jobs the Edit-with-AI chat starts on the open project (initialize, edit) and the
/// compile/fix loop every AI result goes through before it is opened.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Compiles the AI's package and, while it has compile errors the original project did not
    /// have (<paramref name="baselineErrorsJson"/>), sends it back to the AI service as an edit job
    /// that asks to fix them, at most <see cref="MaxFixAttempts"/> times. Returns the last package
    /// and, when errors are left, its compile report.
    /// </summary>
    /// <param name="promoteLayoutWarnings">
    /// Layout warnings count as errors (only when the original project had none).
    /// </param>
    private async Task<FixLoopResult> CompileWithFixLoopAsync(string pbmxPath, string prompt, string baselineErrorsJson,
        HttpClient httpClient, Guid? chatSessionId, Action<string> onStatus, CancellationToken cancellationToken,
        bool promoteLayoutWarnings)
    {
        string userHash = GPTHelper.CreateUserHash();
        string build = CurrentVersion.Version?.ToString();
        bool isDebug = CurrentVersion.IsCurrentDebug ?? false;
        string currentPath = pbmxPath;

        for (int attempt = 0; ; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            onStatus?.Invoke(ResourcesHelper.GetValue("EditWithAI_Compiling"));
            string compiledPath = Path.ChangeExtension(currentPath, ".compiled" + Path.GetExtension(currentPath));
            bool compiled = CompilePackageCommandRunner.TryCompilePackageInProcessStaThread(
                currentPath, compiledPath, out string errorsJson, promoteLayoutWarnings ? PromoteLayoutCategories : null);
            TryDeleteFile(compiledPath);

            List<string> newErrors = compiled ? new List<string>() : GetNewCompileErrors(errorsJson, baselineErrorsJson);
            if (newErrors.Count == 0)
            {
                return new FixLoopResult(currentPath, compiled ? null : errorsJson);
            }

            if (attempt == MaxFixAttempts)
            {
                return new FixLoopResult(currentPath, errorsJson);
            }

            onStatus?.Invoke(ResourcesHelper.GetValue("EditWithAI_FixingCompilerErrors"));
            string fixPrompt = "Fix these compiler errors of the project:" + Environment.NewLine
                + string.Join(Environment.NewLine, newErrors) + Environment.NewLine
                + "The project was made for this request: " + prompt;
            string jobId = await AIApiHelper.StartEditJobAsync(httpClient, await File.ReadAllBytesAsync(currentPath, cancellationToken),
                fixPrompt, userHash, build, isDebug, chatSessionId?.ToString(), cancellationToken).ConfigureAwait(true);
            try
            {
                await AIApiHelper.PollUntilCompleteAsync(httpClient, jobId, onStatus, cancellationToken).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                await AIApiHelper.CancelJobAsync(httpClient, jobId);
                throw;
            }

            byte[] fixedBytes = await AIApiHelper.DownloadPbmxAsync(httpClient, jobId, cancellationToken).ConfigureAwait(true);
            currentPath = Path.Combine(Path.GetTempPath(), $"AI_Fixed_{attempt + 1}_{DateTime.Now:yyyyMMdd_HHmmss}" + Path.GetExtension(pbmxPath));
            await File.WriteAllBytesAsync(currentPath, fixedBytes, cancellationToken).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// The error messages of the compile report ("[Code] Message") that the baseline report does
    /// not hold too; warnings do not count.
    /// </summary>
    private static List<string> GetNewCompileErrors(string errorsJson, string baselineErrorsJson)
    {
        var baseline = new HashSet<string>(ReadCompileErrors(baselineErrorsJson));
        return ReadCompileErrors(errorsJson).Where(error => !baseline.Contains(error)).Distinct().ToList();
    }

    private static IEnumerable<string> ReadCompileErrors(string errorsJson)
    {
        if (string.IsNullOrWhiteSpace(errorsJson))
        {
            return Enumerable.Empty<string>();
        }

        try
        {
            return JObject.Parse(errorsJson)["Messages"] is JArray messages
                ? messages.Where(m => !string.Equals(m.Value<string>("Type"), "Warning", StringComparison.OrdinalIgnoreCase))
                    .Select(m => $"[{m.Value<string>("Code")}] {m.Value<string>("Message")}")
                    .ToList()
                : new List<string> { errorsJson };
        }
        catch (JsonException)
        {
            // A report that is no JSON is one error text.
            return new List<string> { errorsJson };
        }
    }

    /// <summary>
    /// Asks the AI service to initialize the open project (the structure and descriptions its
    /// edits rely on) and opens the result in its place. True when the initialized project is open.
    /// </summary>
    private async Task<bool> RunEditWithAIInitAsync(PackageInfo package)
    {
        ReplaceLastAssistantMessageWithProgress(ResourcesHelper.GetValue("EditWithAI_Initializing"));
        string resultPath = await RunEditWithAIJobAsync(package, ResourcesHelper.GetValue("EditWithAI_Initializing"),
            async (httpClient, pbmxBytes, sessionId, cancellationToken) => await AIApiHelper.StartInitJobAsync(
                httpClient, pbmxBytes, GPTHelper.CreateUserHash(), CurrentVersion.Version?.ToString(),
                CurrentVersion.IsCurrentDebug ?? false, sessionId, cancellationToken).ConfigureAwait(true),
            null, null).ConfigureAwait(true);

        if (resultPath == null || !await OpenAIResultAsync(resultPath).ConfigureAwait(true))
        {
            ReplaceLastAssistantMessage(ResourcesHelper.GetValue("PbChartControl_ErrorMessage"));
            FocusEditWithAIChatTextBox();
            return false;
        }

        ReplaceLastAssistantMessage(ResourcesHelper.GetValue("EditWithAI_InitDone"));
        FocusEditWithAIChatTextBox();
        return true;
    }

    /// <summary>
    /// Applies the edit the chat agreed on: the messages not yet applied become the prompt (the
    /// earlier ones its context), the edited project is repaired against the compile errors the
    /// original already had, the block definitions of scripts the edit left alone are copied back,
    /// and the result is opened in place of the project.
    /// </summary>
    private async Task RunEditWithAIEditAsync(PackageInfo package, string editPrompt)
    {
        (string prompt, string previousContext, int appliedIndex) = BuildEditRequestFromHistory(editPrompt);
        var blockSnapshot = SnapshotScriptBlocks(package);
        List<AIApiHelper.ChatHistoryItem> conversation = previousContext == null
            ? null
            : new List<AIApiHelper.ChatHistoryItem> { new AIApiHelper.ChatHistoryItem { Role = "user", Content = previousContext } };
        string finalErrorsJson = null;

        ReplaceLastAssistantMessageWithProgress(ResourcesHelper.GetValue("EditWithAIDialog_Applying"));
        string resultPath = await RunEditWithAIJobAsync(package, ResourcesHelper.GetValue("EditWithAIDialog_Applying"),
            async (httpClient, pbmxBytes, sessionId, cancellationToken) => await AIApiHelper.StartEditJobAsync(
                httpClient, pbmxBytes, prompt, GPTHelper.CreateUserHash(), CurrentVersion.Version?.ToString(),
                CurrentVersion.IsCurrentDebug ?? false, sessionId, cancellationToken, conversation).ConfigureAwait(true),
            prompt, errors => finalErrorsJson = errors).ConfigureAwait(true);

        if (resultPath != null)
        {
            resultPath = RestoreUnchangedBlocksIntoFile(resultPath, blockSnapshot);
        }

        if (resultPath == null || !await OpenAIResultAsync(resultPath).ConfigureAwait(true))
        {
            ReplaceLastAssistantMessage(ResourcesHelper.GetValue("PbChartControl_ErrorMessage"));
            FocusEditWithAIChatTextBox();
            return;
        }

        _editWithAiAppliedIndex = appliedIndex;
        ReplaceLastAssistantMessage(finalErrorsJson == null
            ? ResourcesHelper.GetValue("EditWithAI_Done")
            : ResourcesHelper.GetValue("EditWithAI_FixLoopExhaustedHeader") + Environment.NewLine
              + FormatCompileErrorsForChat(finalErrorsJson) + Environment.NewLine
              + ResourcesHelper.GetValue("EditWithAI_FixLoopExhaustedFooter"));
        FocusEditWithAIChatTextBox();
    }

    /// <summary>
    /// Sends the open project (its building-block XML left out) to the job
    /// <paramref name="startJob"/> starts, waits for it and downloads the result; an edit result
    /// (<paramref name="fixPrompt"/> set) then goes through the compile/fix loop against the
    /// original's compile errors. Returns the result's path, or null when the job failed or was
    /// cancelled (the task runner has shown why).
    /// </summary>
    private async Task<string> RunEditWithAIJobAsync(PackageInfo package, string label,
        Func<HttpClient, byte[], string, CancellationToken, Task<string>> startJob, string fixPrompt, Action<string> setFinalErrors)
    {
        string pbmxFilePath = null;
        Action restoreBlocks = StripBuildingBlocksForAI(package);
        try
        {
            pbmxFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package, ViewModel.TempPackageFolderPath, false, false, true);
        }
        finally
        {
            restoreBlocks();
        }

        if (string.IsNullOrEmpty(pbmxFilePath))
        {
            return null;
        }

        var dispatcher = Dispatcher;
        string sessionId = (_editWithAiSessionId ??= Guid.NewGuid()).ToString();
        string resultPath = null;
        TaskRunnerResult result = await TaskRunner.RunAsync(this, new TaskRunnerSettings(label, null, 0),
            async (progress, cancellationToken) =>
            {
                void Report(string message) => dispatcher.BeginInvoke(new Action(() => progress.Report(message)));

                byte[] pbmxBytes = await File.ReadAllBytesAsync(pbmxFilePath, cancellationToken).ConfigureAwait(true);
                using var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };

                // The original is compiled beside the job, so the fix loop can tell the errors it
                // already had from the ones the edit brought in.
                Task<string> baselineTask = fixPrompt == null ? Task.FromResult<string>(null) : Task.Run(() =>
                {
                    CompilePackageCommandRunner.TryCompilePackageInProcessStaThread(pbmxFilePath,
                        Path.ChangeExtension(pbmxFilePath, ".baseline.compiled.pbmx"), out string baselineErrors, PromoteLayoutCategories);
                    return baselineErrors;
                }, cancellationToken);

                string jobId = await startJob(httpClient, pbmxBytes, sessionId, cancellationToken).ConfigureAwait(true);
                try
                {
                    await AIApiHelper.PollUntilCompleteAsync(httpClient, jobId, Report, cancellationToken).ConfigureAwait(true);
                }
                catch (OperationCanceledException)
                {
                    await AIApiHelper.CancelJobAsync(httpClient, jobId);
                    throw;
                }

                byte[] resultBytes = await AIApiHelper.DownloadPbmxAsync(httpClient, jobId, cancellationToken).ConfigureAwait(true);
                string downloadedPath = Path.Combine(Path.GetTempPath(), "AI_Edited_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(pbmxFilePath));
                await File.WriteAllBytesAsync(downloadedPath, resultBytes, cancellationToken).ConfigureAwait(true);

                if (fixPrompt == null)
                {
                    resultPath = downloadedPath;
                    return;
                }

                string baselineErrorsJson = await baselineTask.ConfigureAwait(true);
                FixLoopResult fixResult = await CompileWithFixLoopAsync(downloadedPath, fixPrompt, baselineErrorsJson, httpClient,
                    _editWithAiSessionId, Report, cancellationToken, !HasLayoutErrors(baselineErrorsJson)).ConfigureAwait(true);
                setFinalErrors?.Invoke(fixResult.FinalErrorsJson);
                resultPath = fixResult.Path;
            }).ConfigureAwait(true);

        TryDeleteFile(pbmxFilePath);
        EditWithAIChatControl.AnswerIsLoading = false;
        return result.Handle(null, true, true, true) ? resultPath : null;
    }

    /// <summary>
    /// Opens the AI's project in place of the open one; it keeps the open project's save
    /// location, so saving writes the edited project where the original was.
    /// </summary>
    private async Task<bool> OpenAIResultAsync(string resultPath)
    {
        string packageFolderPath = ViewModel.PackageFolderPath;
        if (!await ViewModel.CreateNewPackageAsync(resultPath).ConfigureAwait(true))
        {
            return false;
        }

        ViewModel.PackageFolderPath = packageFolderPath;
        return true;
    }

    /// <summary>
    /// Shows a job's progress text in place of the "typing..." bubble while it runs.
    /// </summary>
    private void ReplaceLastAssistantMessageWithProgress(string text)
    {
        ReplaceLastAssistantMessage(text);
        EditWithAIChatControl.AnswerIsLoading = true;
    }

    private static void TryDeleteFile(string path)
    {
        try
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException ex)
        {
            LogHelper.Warning("Could not delete the temporary file " + path + ": " + ex.Message);
        }
        catch (UnauthorizedAccessException ex)
        {
            LogHelper.Warning("Could not delete the temporary file " + path + ": " + ex.Message);
        }
    }

    /// <summary>
    /// The "Create with AI" examples (prompt, preview image, project). No example data ships with this
    /// version (no prompts, images or example projects in the repository), so the list is empty and the
    /// show-example button does nothing, as it already does for zero examples (lead decision 15:03).
    /// </summary>
    private List<CreateWithAIExample> LoadAIExamplesWithImages() => new List<CreateWithAIExample>();

    /// <summary>The example project of the given number; none ships (see LoadAIExamplesWithImages), so null.</summary>
    private static byte[] TryLoadAIExamplePbmx(int exampleNumber) => null;
}
