/*
 * Two context-menu handlers send the open package to a remote AI service and load the package it
 * returns. Both save the package to a temporary folder and zip it on a worker task with building
 * blocks stripped. They then start a job over HTTP, poll it while forwarding progress text to the
 * UI dispatcher, write the downloaded file into the system temp folder and pass its path to a
 * completion method. The edit handler also asks for a prompt and compiles the original package in
 * parallel as a baseline. It then runs a compile-and-fix loop on the result and puts untouched
 * blocks back. Temporary folders are removed in finally blocks on success, failure and
 * cancellation.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.CommandLine;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    partial class MainWindow
    {
        private async void OnInitWithLlm(object sender, RoutedEventArgs e)
        {
            // Closes the drop-down menu of the button that raised the event; a sender that is not
            // a Button skips this step.
            var button = sender as Button;
            if (button != null)
                button.ContextMenu.IsOpen = false;

            if (ViewModel?.Package == null)
            {
                MessageBoxHelper.ShowWarningOkay(
                    this,
                    ResourcesHelper.GetValue("MainWindow_OpenAPackageFirst"));
                return;
            }
            var package = ViewModel.Package;

            var tempPackageFolderPath = ViewModel.PackageIO.SaveToTempFolder(package);
            string pbmxFilePath = null;
            // StripBuildingBlocksForAI changes the package before zipping and returns an undo
            // action. The finally block runs it, so the in-memory package is restored even when
            // archive creation throws.
            await Task.Run(async () =>
            {
                var stripAI = StripBuildingBlocksForAI(package);
                try
                {
                    pbmxFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package, tempPackageFolderPath, false, false, false);
                }
                finally
                {
                    stripAI();
                }
            });

            // Captured on the UI thread because the progress callbacks below are invoked from
            // worker code and must post their Report calls back through it.
            var dispatcher = Dispatcher;
            string initializedFilePath = null;
            string pathToLoad = null;

            var progress = new TaskRunnerProgress();
            try
            {
                var result = await TaskRunner.RunWithProgressAsync(
                    ResourcesHelper.GetValue("MainWindow_GeneratingProject"),
                    async (progress, cancellationToken) =>
                    {
                        var pbmxBytes = File.ReadAllBytes(pbmxFilePath);
                        // An empty archive is raised as MessageException, whose text the first
                        // catch below shows to the user unchanged.
                        if (pbmxBytes.Length == 0) throw new MessageException("Could not read current project file.");

                        // A request that exceeds the 30 minute timeout throws
                        // TaskCanceledException. That is an OperationCanceledException, so the
                        // handler around polling catches it as well.
                        using (var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(30) })
                        {
                            var userHash = GPTHelper.CreateUserHash();
                            var build = CurrentVersion.Version?.ToString();
                            var isDebug = CurrentVersion.IsCurrentDebug ?? false;

                            var jobId = await AIApiHelper.StartInitJobAsync(
                                httpClient, pbmxBytes, userHash, build, isDebug, _editWithAiSessionId, cancellationToken);

                            try
                            {
                                await AIApiHelper.PollUntilCompleteAsync(httpClient, jobId,
                                    msg => dispatcher.BeginInvoke(new Action(() => progress.Report(msg))),
                                    cancellationToken);
                            }
                            catch (OperationCanceledException)
                            {
                                // The remote job is cancelled before the exception is rethrown, so
                                // it still propagates out of the worker after the server has been
                                // told to stop.
                                await AIApiHelper.CancelJobAsync(httpClient, jobId);
                                throw;
                            }

                            var fileBytes = await AIApiHelper.DownloadPbmxAsync(httpClient, jobId, cancellationToken);

                            // The result keeps the extension of the archive that was sent, .pbfx
                            // or .pbmx. Its name carries a timestamp down to the second, so
                            // repeated runs do not overwrite each other.
                            var extension = pbmxFilePath.EndsWith(".pbfx", StringComparison.OrdinalIgnoreCase) ? ".pbfx" : ".pbmx";
                            initializedFilePath = Path.Combine(Path.GetTempPath(), "AI_Init_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + extension);
                            File.WriteAllBytes(initializedFilePath, fileBytes);
                        }
                    },
                    true, progress, showCancellationMessage: false);

                // A run that ends in any state other than Finished returns here without loading
                // anything; the finally block still removes the temporary folder.
                if (result.ExitCodeAsEnum != TaskRunnerExitCode.Finished) return;

                Dispatcher.Invoke(() => { pathToLoad = initializedFilePath; });
                InitWithAICompletedSuccesfully(package, pathToLoad: pathToLoad);
            }
            catch (MessageException ex)
            {
                // MessageException carries text meant for the user and is shown as it is. Any
                // other exception has its message inserted into a localized template in the next
                // catch.
                LogHelper.Error(ResourcesHelper.GetValue("MainWindow_CouldNotCreateTheProject"), ex);
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("MainWindow_Error"),
                    ex.Message);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ResourcesHelper.GetValue("MainWindow_CouldNotCreateTheProject"), ex);
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("MainWindow_Error"),
                    ResourcesHelper.GetValue("MainWindow_AnErrorOccurredWhileCreatingTheProject_0_", ex.Message));
            }
            finally
            {
                LogHelper.Debug("Init with LLM finished, removing temporary folders: " + tempPackageFolderPath);
                FolderHelper.RemoveTempFolder(tempPackageFolderPath);
            }
        }
    
        #region editWithLLM

        private async void OnEditWithLlm(object sender, RoutedEventArgs ev)
        {
            // The sender is cast directly, so this handler expects to be raised by a Button that
            // has a context menu.
            Button senderButton = (Button)sender;
            senderButton.ContextMenu.IsOpen = false;

            if( ViewModel?.Package == null)
            {
                MessageBoxHelper.ShowWarningOkay(
                    this,
                    ResourcesHelper.GetValue("MainWindow_OpenAPackageFirst"));
                return;
            }
            var package = ViewModel.Package;
            // Taken before stripping and zipping. After the fix loop it is used to put blocks back
            // into the result file.
            var blockSnapshot = CaptureBlockSnapshot(package);

            var tempPackageFolderPath = ViewModel.PackageIO.SaveToTempFolder(package);
            string pbmxFilePath = null;
            await Task.Run(async () =>
            {
                var stripAI = StripBuildingBlocksForAI(package);
                try
                {
                    pbmxFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package, tempPackageFolderPath, false, false, false);
                }
                finally
                {
                    stripAI();
                }
            });

            // The prompt is asked for only after the archive exists. A null result means there is
            // nothing to send, so the temp folder is removed before returning.
            var editPromptResult = EditPromt();
            if (editPromptResult == null)
            {
                FolderHelper.RemoveTempFolder(tempPackageFolderPath);
                return; // User cancelled or gave empty prompt
            }
            var editPrompt = editPromptResult.Prompt;
            var conversation = editPromptResult.Conversation;

            var dispatcher = Dispatcher;
            string generatedFilePath = null;
            string editFinalCompileErrors = null;
            string pathToLoad = null;

            var progress = new TaskRunnerProgress();
            try
            {
                var result = await TaskRunner.RunWithProgressAsync(
                    ResourcesHelper.GetValue("MainWindow_EditingProject"),
                    async (progress, cancellationToken) =>
                    {
                        var pbmxBytes = File.ReadAllBytes(pbmxFilePath);
                        if (pbmxBytes.Length == 0)
                            throw new MessageException("Could not read current project file.");

                        using (var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(30) })
                        {
                            var userHash = GPTHelper.CreateUserHash();
                            var build = CurrentVersion.Version?.ToString();
                            var isDebug = CurrentVersion.IsCurrentDebug ?? false;

                            // Path.ChangeExtension replaces only the last extension, so a sent
                            // "project.pbmx" compiles to "project.baseline.compiled.pbmx" in the
                            // same folder.
                            var baselinePath = Path.ChangeExtension(pbmxFilePath, ".baseline.compiled.pbmx");
                            // The original package is compiled on a pool thread while the remote
                            // job runs. Only its error text is kept, as the task result.
                            var baselineTask = Task.Run(() =>
                            {
                                CompilePackageCommandRunner.TryCompilePackageInProcessStaThread(
                                    pbmxFilePath, baselinePath, out var baselineErrors, PromoteLayoutCategories);
                                return baselineErrors;
                            }, cancellationToken);

                            var chatSessionId = _editWithAiSessionId;
                            var jobId = await AIApiHelper.StartEditJobAsync(
                                httpClient, pbmxBytes, editPrompt, userHash, build, isDebug, chatSessionId, cancellationToken, conversation);
                            try
                            {
                                await AIApiHelper.PollUntilCompleteAsync(httpClient, jobId,
                                    msg => dispatcher.BeginInvoke(new Action(() => progress.Report(msg))),
                                    cancellationToken);
                            }
                            catch (OperationCanceledException)
                            {
                                await AIApiHelper.CancelJobAsync(httpClient, jobId);
                                throw;
                            }

                            // Awaited only after polling finishes, so the baseline compile
                            // overlaps the remote job. ConfigureAwait(false) lets the remaining
                            // steps continue on any thread, which is why progress still goes
                            // through the captured dispatcher.
                            var baselineErrorsJson = await baselineTask.ConfigureAwait(false);

                            var fileBytes = await AIApiHelper.DownloadPbmxAsync(httpClient, jobId, cancellationToken);

                            var extension = pbmxFilePath.EndsWith(".pbfx", StringComparison.OrdinalIgnoreCase) ? ".pbfx" : ".pbmx";
                            var editedFilePath = Path.Combine(Path.GetTempPath(), "AI_Edited_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + extension);
                            File.WriteAllBytes(editedFilePath, fileBytes);

                            // The loop gets the edited file, the prompt, the baseline errors and
                            // the same session id used to start the job. The last argument is true
                            // only when HasLayoutErrors finds no layout errors in the baseline.
                            var fixResult = await CompileWithFixLoopAsync(
                                editedFilePath,
                                editPrompt,
                                baselineErrorsJson,
                                httpClient,
                                chatSessionId,
                                msg => dispatcher.BeginInvoke(
                                    new Action(() => progress.Report(msg))),
                                cancellationToken,
                                !HasLayoutErrors(baselineErrorsJson));

                            generatedFilePath = fixResult.Path;
                            editFinalCompileErrors = fixResult.FinalErrorsJson;
                            // The restored path replaces the fix-loop path, so that path is the
                            // one loaded and later deleted in finally.
                            generatedFilePath = RestoreUnchangedBlocksIntoFile(generatedFilePath, blockSnapshot);
                        }
                    },
                    true, progress, showCancellationMessage:false); 

                if (result.ExitCodeAsEnum != TaskRunnerExitCode.Finished) return;

                // Error text that starts with "[" (a JSON array) is not merged. Other text is
                // populated into HTMLCheckMessages and the HTML check views are refreshed. A parse
                // failure is only logged, and the edited package still loads.
                if (editFinalCompileErrors != null && !editFinalCompileErrors.TrimStart().StartsWith("["))
                {
                    try
                    {
                        JsonConvert.PopulateObject(editFinalCompileErrors, ViewModel.Package.HTMLCheckMessages);
                        RefreshHTMLCompileMessages();
                        HTMLCheckError();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Could not deserialize HTML check messages", ex);
                    }
                }

                // Reads the path set inside the worker lambda through the dispatcher before
                // passing it to EditWithAIComplete.
                Dispatcher.Invoke(() => { pathToLoad = generatedFilePath; });
                EditWithAIComplete(package, pathToLoad: pathToLoad);
            }
            catch (MessageException ex)
            {
                LogHelper.Error(ResourcesHelper.GetValue("MainWindow_CouldNotEditTheProject"), ex);
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("MainWindow_Error"),
                    ex.Message);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ResourcesHelper.GetValue("MainWindow_CouldNotEditTheProject"), ex);
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("MainWindow_Error"),
                    ResourcesHelper.GetValue("MainWindow_AnErrorOccurredWhileEditingTheProject_0_", ex.Message));
            }
            finally
            {
                // Runs after EditWithAIComplete has received the path. A failed delete is logged
                // and does not stop removal of the temporary folder.
                try
                {
                    if (!string.IsNullOrEmpty(pbmxFilePath) && File.Exists(pbmxFilePath))
                        File.Delete(pbmxFilePath);
                    if (!string.IsNullOrEmpty(generatedFilePath) && File.Exists(generatedFilePath))
                        File.Delete(generatedFilePath);
                    LogHelper.Debug("Deleted edit/init tmp results");
                }
                catch(Exception ex)
                {
                    LogHelper.Error("Could not delete tmp result files after edit!", ex);
                }
                LogHelper.Debug("Edit with LLM finished, removing temporary folders: " + tempPackageFolderPath);
                FolderHelper.RemoveTempFolder(tempPackageFolderPath);
            }
        }

        #endregion
    }
}
