/*
 * Runs the uninstall as soon as the page is shown, reports progress on the bar and message text,
 * and then navigates to FinishedPage. Given a manifest and component IDs, it builds the
 * uninstaller from them and calls OnComponentsUninstalled afterwards. Otherwise it builds the
 * uninstaller from the uninstall.json path next to the executable. Every button cancels the shared
 * token source; Back returns to the previous page when it can, and every other case shuts the
 * application down.
 */
#pragma warning disable 1591

namespace Obdenix.Uninstaller.Pages {
    
    
    /// <summary>
    /// ProgressPage
    /// </summary>
    public partial class ProgressPage : global::System.Windows.Controls.Page, global::System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Created only when a run starts, so it stays null until Loaded fires; that is why the
        /// handlers use ?. on it.
        /// </summary>
        private global::System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Null until a manifest loads. Cancel, Back and Next stop it directly as well as through
        /// the token.
        /// </summary>
        private global::ZalveLix.Tasks.Builders.SetupBuilder _uninstaller;

        /// <summary>
        /// Both stay null with the parameterless constructor. A non-null _manifest switches
        /// RunUninstallAsync to the component path.
        /// </summary>
        private global::ZalveLix.Tasks.Models.UninstallManifest _manifest;
        private global::System.Collections.Generic.IReadOnlyList<string> _selectedComponentIds;

        public ProgressPage() {
            InitializeComponent();
            versionLabel.Content = "Version " + global::Obdenix.Uninstaller.App.SetupInfo.Version;
            // The work starts from Loaded rather than the constructor, so the page is visible
            // before the uninstall begins.
            this.Loaded += ProgressPage_Loaded;
        }

        /// <summary>
        /// Removes the manifest's tasks and those of the required and selected components.
        /// </summary>
        public ProgressPage(global::ZalveLix.Tasks.Models.UninstallManifest manifest,
            global::System.Collections.Generic.IReadOnlyList<string> selectedComponentIds) : this() {
            // Chaining to this() first runs InitializeComponent and subscribes to Loaded before
            // the fields are set.
            _manifest = manifest;
            _selectedComponentIds = selectedComponentIds;
        }

        /// <summary>Runs after a component uninstall has finished, when the component pages are built.</summary>
        partial void OnComponentsUninstalled();

        /// <summary>
        /// An async void handler is used here. RunUninstallAsync catches its own exceptions, so
        /// none escapes to the dispatcher.
        /// </summary>
        private async void ProgressPage_Loaded(object sender, global::System.Windows.RoutedEventArgs e) {
            await RunUninstallAsync();
        }

        private async global::System.Threading.Tasks.Task RunUninstallAsync() {
            _cancellationTokenSource = new global::System.Threading.CancellationTokenSource();

            try {
                // Find uninstall.json — sits next to the exe
                var uninstallJsonPath = global::System.IO.Path.Combine(
                    global::System.IO.Path.GetDirectoryName(global::System.Environment.ProcessPath),
                    "uninstall.json");

                // The file is checked even when a manifest was passed in, so a missing
                // uninstall.json always ends in an error box and shutdown.
                if (!global::System.IO.File.Exists(uninstallJsonPath)) {
                    ShowError($"Uninstall manifest not found: {uninstallJsonPath}");
                    return;
                }

                _uninstaller = _manifest is null
                    ? global::ZalveLix.Tasks.Builders.SetupBuilder.FromUninstallManifest(uninstallJsonPath)
                    : global::ZalveLix.Tasks.Builders.SetupBuilder.FromUninstallManifest(_manifest, _selectedComponentIds);

                if (_uninstaller is null) {
                    ShowError("Failed to load uninstall manifest.");
                    return;
                }

                // An empty TaskMessage leaves the previous text in place, so the label shows the
                // last non-empty step while the bar keeps moving.
                var progress = new global::System.Progress<global::ZalveLix.Tasks.Models.SetupProgress>(p => {
                    Dispatcher.Invoke(() => {
                        UninstallProgressBar.Value = p.OverallPercentComplete;
                        if (!string.IsNullOrEmpty(p.TaskMessage))
                            ProgressMessageTxtBlock.Text = p.TaskMessage;
                    });
                });

                await _uninstaller.ExecuteAsync(progress, _cancellationTokenSource.Token);
                // Only the component path calls the hook. A run started from uninstall.json alone
                // skips it.
                if (_manifest is not null)
                    OnComponentsUninstalled();

                // FinishedPage is reached only after ExecuteAsync completes without throwing.
                Dispatcher.Invoke(() => {
                    NavigationService.Navigate(new FinishedPage());
                });
            } catch (global::System.OperationCanceledException) {
                // User cancelled — shut down
                global::System.Windows.Application.Current.Shutdown();
            } catch (global::System.Exception ex) {
                // Any other failure shows its message and ends the application through ShowError,
                // so the page never stays open after an error.
                ShowError($"Uninstallation failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Shows a modal error box and shuts down once it is dismissed. Dispatcher.Invoke lets this
        /// be called from any thread.
        /// </summary>
        private void ShowError(string message) {
            Dispatcher.Invoke(() => {
                global::System.Windows.MessageBox.Show(
                    message,
                    "Uninstall Error",
                    global::System.Windows.MessageBoxButton.OK,
                    global::System.Windows.MessageBoxImage.Error);
                global::System.Windows.Application.Current.Shutdown();
            });
        }

        private void CloseButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            _cancellationTokenSource?.Cancel();
            global::System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Cancels both the token and the builder, then exits without waiting for the run to stop.
        /// </summary>
        private void CancelButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            _cancellationTokenSource?.Cancel();
            _uninstaller?.Cancel();
            global::System.Windows.Application.Current.Shutdown();
        }

        private void BackButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            _cancellationTokenSource?.Cancel();
            _uninstaller?.Cancel();
            // When there is no page to go back to, Back behaves like Cancel and shuts down.
            if (NavigationService.CanGoBack) {
                NavigationService.GoBack();
            } else {
                global::System.Windows.Application.Current.Shutdown();
            }
        }

        private void NextButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
            _cancellationTokenSource?.Cancel();
            _uninstaller?.Cancel();
            global::System.Windows.Application.Current.Shutdown();
        }
    }
}

#pragma warning restore 1591
