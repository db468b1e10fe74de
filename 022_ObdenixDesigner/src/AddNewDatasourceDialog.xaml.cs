/*
 * Backs a WPF dialog where the user picks a new data source: either a built-in one read from
 * embedded JSON resources, or a custom list definition supplied by an extension. The same dialog
 * installs, updates, downloads and deletes extensions. On load, categories and data sources are
 * read from assembly resources and a recently used list is rebuilt from a semicolon-separated
 * setting. Assigning SelectedDatasourceCategory runs OnDatasourceCategoryChanged, which switches
 * between the data source pane and the extension pane, and the filter box shows or hides items by
 * setting their Visibility from a fuzzy score. The extension list is built the first time the
 * Extensions category opens, by merging an online list with the definitions held by the main
 * window's ExtensionManager; installs and deletes end in UpdateView, which re-sorts and rebinds
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Syncfusion.Windows.Controls.Input;

namespace Obdenix.Designer
{
    internal partial class AddNewDatasourceDialog : ObdenixWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Last text seen by FilterTextBox_TextChanged; the scoring lambdas read it as the needle
        /// for every item.
        /// </summary>
        private string _filter = string.Empty;
        private DatasourceCategory _selectedDatasourceCategory;
        /// <summary>
        /// Set only while FilterTextBox_TextChanged switches to the All category, so that
        /// OnDatasourceCategoryChanged keeps the typed filter instead of clearing it. It is reset
        /// in a finally block, so a throwing switch cannot leave it set.
        /// </summary>
        private bool _categoryChangedByFilter;
        /// <summary>
        /// Backing list for the Extensions pane. LoadExtensions and UpdateView replace it
        /// wholesale, and installs and deletes change it in place. OnDatasourceCategoryChanged
        /// treats an empty list as not yet loaded.
        /// </summary>
        private List<ExtensionItemViewModel> _loadedExtensions = new List<ExtensionItemViewModel>();
        private PackageInfoTypes _packageType;

        /// <summary>
        /// Filled once from datasource_categories.json. Category lookups elsewhere go by Tag, using
        /// the tags "All", "RecentlyUsed" and "Extensions".
        /// </summary>
        public ObservableCollection<DatasourceCategory> DatasourceCategories { get; } = new ObservableCollection<DatasourceCategory>();
        /// <summary>
        /// Every built-in data source from datasources.json. Filtering and category changes never
        /// remove items from it; they only set each item's Visibility.
        /// </summary>
        public ObservableCollection<Datasource> Datasources { get; set; } = new ObservableCollection<Datasource>();
        /// <summary>
        /// Holds separate Datasource objects built from matching entries in Datasources, so their
        /// Visibility is managed apart from the All and category views.
        /// </summary>
        public ObservableCollection<Datasource> RecentlyUsedDatasources { get; } = new ObservableCollection<Datasource>();

        public DatasourceCategory SelectedDatasourceCategory
        {
            get => _selectedDatasourceCategory;
            // The setter has no equality check, so assigning the current category again still
            // re-runs OnDatasourceCategoryChanged; FilterTextBox_TextChanged relies on this to
            // reset the All view. Change notification is raised before the panes are rebuilt.
            set
            {
                _selectedDatasourceCategory = value;

                OnPropertyChanged("SelectedDatasourceCategory");
                OnDatasourceCategoryChanged();
            }
        }

        public List<ExtensionItemViewModel> LoadedExtensions
        {
            get => _loadedExtensions;
            // Callers replace the whole list through this setter. In-place Add and Remove on the
            // List raise no notification, which is why UpdateView rebinds ExtensionsListView
            // afterwards.
            set
            {
                _loadedExtensions = value;

                OnPropertyChanged("LoadedExtensions");
            }
        }

        /// <summary>
        /// Set only by OnResultDatasource, right before the dialog closes with DialogResult true.
        /// It stays null when the user cancels or picks an extension instead.
        /// </summary>
        public Datasource ResultDatasource { get; private set; }

        /// <summary>
        /// Item1 is the extension Id and Item2 is the custom list definition ID, set only by
        /// OnResultExtension. It stays null when a built-in data source was chosen or the dialog
        /// was cancelled.
        /// </summary>
        public Tuple<string, string> ResultExtension { get; private set; }

        public AddNewDatasourceDialog(PackageInfoTypes packageType)
        {
            InitializeComponent();

            _packageType = packageType;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Categories must be loaded first, because the assignments below look categories up by
            // Tag, and each assignment immediately runs OnDatasourceCategoryChanged to build the
            // visible list.
            this.LoadDatasourceCategories();
            this.LoadDatasources();

            // Recently Used opens first only when at least one stored tag matched a known data
            // source; otherwise All opens. If no category carries the tag, FirstOrDefault gives
            // null and OnDatasourceCategoryChanged returns without setting up any pane.
            if (this.RecentlyUsedDatasources != null && this.RecentlyUsedDatasources.Count > 0)
            {
                this.SelectedDatasourceCategory =
                    this.DatasourceCategories.FirstOrDefault(x => x.Tag == "RecentlyUsed");
            }
            else
            {
                this.SelectedDatasourceCategory = this.DatasourceCategories.FirstOrDefault(x => x.Tag == "All");
            }

        }

        private void LoadDatasources()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Single throws if no embedded resource name, or more than one, ends with
            // datasources.json (case-insensitive). The categories resource does not match, because
            // its name ends in categories.json.
            var resourceName = assembly.GetManifestResourceNames().Single(n => n.EndsWith("datasources.json", StringComparison.OrdinalIgnoreCase));

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                JsonSerializer serializer = new JsonSerializer();

                var data = (List<Datasource>)serializer.Deserialize(reader, typeof(List<Datasource>));

                this.Datasources.AddRange(data, false).OrderBy(x => x.Tag);
            }

            // The setting is split on ';' with StringSplitOptions.None, so empty pieces are kept
            // and looked up like any other tag. Pieces that match no data source Tag are skipped
            // below.
            string[] recentlyUsedDatasources = global::Obdenix.Designer.Properties.Settings.Default.RecentCreatedDatasources.Split(';', StringSplitOptions.None);

            // The order of the setting is kept, and a tag that is listed twice adds two entries.
            foreach (string recentDatasource in recentlyUsedDatasources.ToList())
            {
                var value = this.Datasources
                    .FirstOrDefault(x => x.Tag == recentDatasource);

                if (value != null)
                {
                    // A new Datasource object is built from the match rather than adding the match
                    // itself, so collapsing items in the other views does not affect the recent
                    // entries.
                    this.RecentlyUsedDatasources.Add(new Datasource(value, true));
                }
            }
        }

        private void LoadDatasourceCategories()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The same Single rule applies: exactly one resource name may end with
            // datasource_categories.json.
            var resourceName = assembly.GetManifestResourceNames().Single(n => n.EndsWith("datasource_categories.json", StringComparison.OrdinalIgnoreCase));

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                JsonSerializer serializer = new JsonSerializer();
                var data = (List<DatasourceCategory>)serializer.Deserialize(reader, typeof(List<DatasourceCategory>));

                // The order of categories in the resource becomes the order of
                // DatasourceCategories.
                this.DatasourceCategories.AddRange(data, false);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it; ShowDialog then
            // returns false and neither result property is set.
            this.DialogResult = false;
        }

        private void OnResultDatasource(object sender, MouseButtonEventArgs e)
        {
            // Anything whose DataContext is not a Datasource is ignored. In the Recently Used view
            // the DataContext is the copy held in RecentlyUsedDatasources, so that copy becomes
            // the result.
            if (sender is ExtendedGrid button && button.DataContext != null)
            {
                if (button.DataContext is Datasource datasource)
                {
                    this.ResultDatasource = datasource;
                    this.DialogResult = true;
                }
            }
        }

        private void OnResultExtension(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is CustomListDefinition customListDefinition == false)
            {
                return;
            }

            // Finds the loaded extension that owns the clicked definition, using Contains on each
            // extension's CustomListDefinitionList. If none owns it, the method returns and the
            // dialog stays open.
            var parentExtension = this.LoadedExtensions
                .FirstOrDefault(x => x.CustomListDefinitionList.Contains(customListDefinition));

            if (parentExtension == null)
            {
                return;
            }

            // For example, clicking definition "Orders" of extension "Shop" gives ResultExtension
            // ("Shop", "Orders").
            this.ResultExtension = new Tuple<string, string>(parentExtension.Id, customListDefinition.ID);
            this.DialogResult = true;
        }

        private void OnRemoveFromRecentlyUsedButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is ValriMexButton button &&
                button.DataContext != null)
            {
                var clickedDataContext = button.DataContext;

                if (clickedDataContext is Datasource datasource)
                {
                    // The clicked item is matched by Tag, and the first recent entry with that tag
                    // is removed. If none matches, FirstOrDefault yields null and
                    // ObservableCollection.Remove(null) just returns false.
                    this.RecentlyUsedDatasources.Remove(this.RecentlyUsedDatasources.FirstOrDefault(x => x.Tag == datasource.Tag));

                    // The remaining collection is passed to
                    // DataSourceHelper.OverrideRecentCreatedDatasources after each removal.
                    DataSourceHelper.OverrideRecentCreatedDatasources(this.RecentlyUsedDatasources);

                    // An empty Recently Used view would show nothing, so the dialog switches to
                    // All, which also rebinds the list.
                    if (this.RecentlyUsedDatasources.Count == 0)
                    {
                        this.SelectedDatasourceCategory = this.DatasourceCategories.FirstOrDefault(x => x.Tag == "All");
                    }
                }
            }
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs args)
        {
            this.TryRun(() =>
            {
                // Escape only clears the filter text; the resulting TextChanged event then
                // restores full visibility. Marking the key handled stops the event from routing
                // further.
                if (args.Key == Key.Escape)
                {
                    this.FilterTextBox.Text = string.Empty;

                    args.Handled = true; //prevent default event
                }
            });
        }

        /// <summary>
        /// Rebuilds the panes for the selected category in one of three layouts: Extensions,
        /// RecentlyUsed, or any other tag (All or a real category). Any exception is shown in an
        /// error box instead of escaping the property setter.
        /// </summary>
        private void OnDatasourceCategoryChanged()
        {
            try
            {
                if (this.SelectedDatasourceCategory == null)
                {
                    return;
                }

                // A category picked by the user clears any filter text. When the filter itself
                // caused the change, the text is kept; clearing it would raise TextChanged again
                // and wipe what the user is typing.
                if (_categoryChangedByFilter == false && this.FilterTextBox.Text.IsNotNullOrEmpty())
                {
                    this.FilterTextBox.Text = string.Empty;
                }

                if (this.SelectedDatasourceCategory.Tag == "Extensions")
                {
                    // Extensions load on the first visit. If the list is still empty after loading
                    // (offline with nothing installed), it loads again on the next visit.
                    // LoadExtensions is async void, so it returns at its first await, and the
                    // visibility changes below happen before the list is filled.
                    if (_loadedExtensions == null || _loadedExtensions.Count == 0)
                    {
                        this.LoadExtensions();
                    }

                    this.ExtensionScrollView.Visibility = Visibility.Visible;
                    this.AddButton.Visibility = Visibility.Visible;
                    this.DatasourceScrollView.Visibility = Visibility.Collapsed;
                    // The old-version button appears only when ExtensionManager reports at least
                    // one old-version extension; the other branches collapse it again.
                    if (MainWindow.Current.ExtensionManager != null &&
                        MainWindow.Current.ExtensionManager.OldVersionExtensions != null &&
                        MainWindow.Current.ExtensionManager.OldVersionExtensions.Count > 0)
                    {
                        this.ShowOldExtensionsButton.Visibility = Visibility.Visible;
                    }
                }
                else if (this.SelectedDatasourceCategory.Tag == "RecentlyUsed")
                {
                    this.ExtensionScrollView.Visibility = Visibility.Collapsed;
                    this.AddButton.Visibility = Visibility.Collapsed;
                    this.ShowOldExtensionsButton.Visibility = Visibility.Collapsed;
                    this.DatasourceScrollView.Visibility = Visibility.Visible;
                    this.DatasourceListView.ItemsSource = this.RecentlyUsedDatasources;

                    // Every recent entry is shown. Typing a filter outside the Extensions view
                    // switches to All, so no filter applies to this view.
                    foreach (Datasource datasource in this.RecentlyUsedDatasources)
                    {
                        datasource.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.ExtensionScrollView.Visibility = Visibility.Collapsed;
                    this.AddButton.Visibility = Visibility.Collapsed;
                    this.ShowOldExtensionsButton.Visibility = Visibility.Collapsed;
                    this.DatasourceScrollView.Visibility = Visibility.Visible;

                    if (this.SelectedDatasourceCategory.Tag == "All")
                    {
                        // In the All view, data sources with a non-zero Relevance come first,
                        // ascending by Relevance, followed by the rest ordered by Tag. For
                        // example, relevances A=2, B=0, C=1, D=0 give C, A, then B and D by Tag.
                        var i = this.Datasources
                            .Where(x => x.Relevance != 0)
                            .OrderBy(x => x.Relevance)
                            .Concat(
                                this.Datasources
                                    .Where(x => x.Relevance == 0)
                                    .OrderBy(x => x.Tag));

                        // Materialized once, so the list that gets its Visibility set is the same
                        // list that is bound; each visit binds a new list.
                        var sortedDatasource = i.ToList();

                        foreach (Datasource datasource in sortedDatasource)
                        {
                            datasource.Visibility = Visibility.Visible;
                        }

                        this.DatasourceListView.ItemsSource = sortedDatasource;
                    }
                    else
                    {
                        // For any other category, the full set is bound sorted by Tag, and
                        // membership in the item's Categories decides Visibility. Items outside
                        // the category stay in ItemsSource but are collapsed.
                        List<Datasource> sortedDatasources = this.Datasources
                            .OrderBy(x => x.Tag)
                            .ToList();

                        foreach (Datasource datasource in sortedDatasources)
                        {
                            datasource.Visibility = datasource.Categories.Contains(this.SelectedDatasourceCategory.Tag) ? Visibility.Visible : Visibility.Collapsed;
                        }

                        this.DatasourceListView.ItemsSource = sortedDatasources;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SomethingWentWrongWhenSelectingTheIcon_"), ex);
            }
        }

        /// <summary>
        /// Filters by changing Visibility only; the bound collections always keep all their items.
        /// </summary>
        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                this._filter = textBox.Text;

                // Empty text makes every item of the current kind visible again. For data sources
                // this resets the whole Datasources set, whichever category is showing.
                if (this._filter == string.Empty)
                {
                    if (this.SelectedDatasourceCategory.Tag == "Extensions")
                    {
                        foreach (ExtensionItemViewModel extension in this._loadedExtensions)
                        {
                            extension.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        foreach (Datasource datasource in this.Datasources)
                        {
                            datasource.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    if (this.SelectedDatasourceCategory.Tag == "Extensions")
                    {
                        foreach (ExtensionItemViewModel extension in this._loadedExtensions)
                        {
                            extension.Visibility = Visibility.Collapsed;
                        }

                        // Extensions are scored on Name only, and any extension with a positive
                        // score is shown. Ordering by score only changes the order in which
                        // Visibility is set, not the order of the list.
                        foreach (ExtensionItemViewModel item in this._loadedExtensions.Select(item =>
                        {
                            int score = new List<string>
                            {
                                item.Name
                            }.Select(s => FuzzySearch(this._filter, s)).Max();
                            
                            return new
                            {
                                item,
                                score
                            };
                        }).Where(x => x.score > 0).OrderByDescending(x => x.score).Select(x => x.item))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Typing outside the Extensions view always moves to All, so matches
                            // from every category can show. The flag stops
                            // OnDatasourceCategoryChanged from clearing the text. Re-running the
                            // All setup makes everything visible first, before the collapse below.
                            this._categoryChangedByFilter = true;
                            
                            this.SelectedDatasourceCategory =
                                this.DatasourceCategories.FirstOrDefault(x => x.Tag == "All");
                        }
                        finally 
                        { 
                            this._categoryChangedByFilter = false;
                        }


                        // Every data source is collapsed first, then only those scoring above zero
                        // are shown again.
                        foreach (var datasource in this.Datasources)
                        {
                            datasource.Visibility = Visibility.Collapsed;
                        }

                        foreach (var item in this.Datasources.Select(item =>
                                 {
                                     // A data source is scored against its Name and each Alt
                                     // string, and the best score counts. For filter "pg", a Name
                                     // "PostgreSQL" scores 500, but an Alt "pgsql" scores 1000, so
                                     // the item scores 1000.
                                     var strings = new List<string> { item.Name };

                                     if (item.Alt != null)
                                     {
                                         strings.AddRange(item.Alt);
                                     }

                                     int score = strings.Select(s => FuzzySearch(this._filter, s)).Max();
                                     
                                     return new
                                     {
                                         item,
                                         score
                                     };

                                 }).Where(x => x.score > 0).OrderByDescending(x => x.score).Select(x => x.item))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1000 when haystack contains needle, 500 when the needle's characters appear in
        /// haystack in the same order with gaps between them, and 0 otherwise. By default both
        /// strings are lower-cased and trimmed first. A filter made only of spaces trims to an
        /// empty needle, which every string contains, so every item scores 1000.
        /// </summary>
        private int FuzzySearch(string needle, string haystack, bool ignoreCaseAndTrim = true)
        {
            if (ignoreCaseAndTrim)
            {
                needle = needle.ToLower().Trim();
                haystack = haystack.ToLower().Trim();
            }

            if (haystack.Contains(needle))
            {
                return 1000;
            }

            var hlen = haystack.Length;
            var nlen = needle.Length;

            // A needle longer than the haystack cannot be a subsequence of it, so it scores 0
            // early.
            if (nlen > hlen)
            {
                return 0;
            }

            // j carries over between needle characters, so each match must come after the previous
            // one. For "msr" in "mysql server", m is found at 0, s at 2 and r at 8, giving 500.
            // For "ba" in "abc", b is found at 1 but no a follows, giving 0.
            var j = 0;
            for (var i = 0; i < nlen; i++)
            {
                var nch = needle[i];
                var matched = false;

                while (j < hlen)
                {
                    if (haystack[j++] == nch)
                    {
                        matched = true;
                        break;
                    }
                }

                if (!matched)
                {
                    return 0;
                }
            }

            return 500;
        }

        /// <summary>
        /// Property Changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters above pass property names as string literals, so renaming a property also
        /// means changing its string here.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Installs an online extension by downloading its DownloadUrl. replaceWithoutConfirm is
        /// false, so an already installed copy triggers one of the version prompts.
        /// </summary>
        private async void OnInstallButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                if ((sender as FrameworkElement)?.DataContext is ExtensionItemViewModel extensionViewModel == false)
                {
                    return;
                }

                await this.InstallExtension(null, false, extensionViewModel.DownloadUrl, extensionViewModel);
            });
        }

        /// <summary>
        /// Same as install, but replaceWithoutConfirm is true, so an existing installation is
        /// replaced without any prompt.
        /// </summary>
        private async void OnUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                if ((sender as FrameworkElement)?.DataContext is ExtensionItemViewModel extensionViewModel == false)
                {
                    return;
                }

                await this.InstallExtension(null, true, extensionViewModel.DownloadUrl, extensionViewModel);
            });
        }

        /// <summary>
        /// Installs from a local zip. No view model is passed, so InstallExtension reuses the list
        /// entry with the same ID or adds a new one, and marks it custom.
        /// </summary>
        private async void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                var dialog = new Obdenix.Designer.OpenFileDialog
                {
                    InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                    Title = "Open Obdenix Extension Package",
                    DefaultExt = "zip",
                    Filter = "ZIP (*.zip)|*.zip",
                    AddExtension = true,
                    RestoreDirectory = true
                };

                var result = dialog.ShowDialog(this);

                // ShowDialog returns a nullable bool; only an explicit true continues.
                if (result != null && result.Value)
                {
                    string extensionZipFilePath = dialog.FileName;

                    await this.InstallExtension(extensionZipFilePath);
                }
            });
        }

        private void OnShowOldExtensionsButtonClick(object sender, RoutedEventArgs e)
        {
            // Writes each old-version extension ID on its own line with a " - " prefix and inserts
            // the block into the localized message. Nothing is shown when the list is null or
            // empty.
            this.TryRunWithDispatcher(() =>
                                      {
                                          var oldExtensions = MainWindow.Current.ExtensionManager.OldVersionExtensions;

                                          if (oldExtensions != null && oldExtensions.Count > 0)
                                          {
                                              var message = new StringBuilder();

                                              foreach (ExtensionCatalogEntry oldExtension in oldExtensions)
                                              {
                                                  message.AppendLine($" - {oldExtension.ID}");
                                              }

                                              MessageBoxHelper.Show(this, ResourcesHelper.GetValue("ManageExtensionDialog_OldVersionExtensions_0_", message));
                                          }
                                      });
        }

        private void OnOpenExtensionsFolderButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var extensionFolderPath = FolderHelper.GetExtensionsFolderPath();

                // Explorer is started only when the helper returns a non-empty path.
                if (extensionFolderPath.IsNotNullOrEmpty())
                {
                    System.Diagnostics.Process.Start("explorer.exe", extensionFolderPath);
                }
            });
        }

        private async void OnDownloadButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                // Works on the list's selected item, not on the clicked button's DataContext.
                if (this.ExtensionsListView.SelectedIndex < 0)
                {
                    return;
                }

                object selectedItem = this.ExtensionsListView.SelectedItem;

                if (selectedItem is ExtensionItemViewModel extensionViewModel == false ||
                    extensionViewModel.Id.IsNullOrWhiteSpace())
                {
                    return;
                }

                var extensionsFolderPath = FolderHelper.GetExtensionsFolderPath();

                // Declared outside both lambdas so the save step passed to Handle can read the
                // paths set during preparation.
                var extensionFolderPath = default(string);
                var destinationFilePath = default(string);

                (await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("ManageExtensionDialog_PreparingDownload_"), () =>
                         {
                             try
                             {
                                 // The installed folder <extensions>\<Id> is zipped to
                                 // <extensions>\<Id>.zip, so Id "Shop" gives Shop.zip next to the
                                 // Shop folder. A leftover zip is deleted first. Any failure is
                                 // replaced by a MessageException with localized text, and the
                                 // original exception is dropped.
                                 extensionFolderPath = Path.Combine(extensionsFolderPath, extensionViewModel.Id);
                                 destinationFilePath = Path.Combine(extensionsFolderPath, extensionViewModel.Id + ".zip");

                                 this.DeleteFileAndIgnoreIfFails(destinationFilePath);

                                 ExtensionPackageHelper.CreateZipArchive(extensionFolderPath, destinationFilePath);
                             }
                             catch (Exception)
                             {
                                 throw new MessageException(ResourcesHelper.GetValue("ManageExtensionDialog_UnableToGenerateDownloadExtensionPackage_"));
                             }

                             return Task.CompletedTask;
                         })).Handle(() =>
                         {
                             var dialog = new SaveFileDialog
                             {
                                 FileName = Path.GetFileName(destinationFilePath),
                                 AddExtension = true,
                                 RestoreDirectory = true
                             };

                             var result = dialog.ShowDialog(this);

                             if (result != null && result.Value)
                             {
                                 try
                                 {
                                     // File.Move does not overwrite an existing file, so the
                                     // chosen target is deleted first. If that delete silently
                                     // fails, the move throws and the user sees the save-failed
                                     // message.
                                     this.DeleteFileAndIgnoreIfFails(dialog.FileName);

                                     File.Move(destinationFilePath, dialog.FileName);
                                 }
                                 catch (Exception)
                                 {
                                     throw new MessageException(ResourcesHelper.GetValue("ManageExtensionDialog_UnableToSaveDownloadExtensionPackage_"));
                                 }
                             }

                             // The temporary zip is removed whether or not the user saved it.
                             // After a successful move it is already gone, so the call does
                             // nothing.
                             this.DeleteFileAndIgnoreIfFails(destinationFilePath);
                         });
            });
        }

        private async void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                // The user confirms before the sender's view model is even checked.
                if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ManageExtensionDialog_DoYouReallyWantToDeleteTheSelectedExtension_")) == false)
                {
                    return;
                }

                object dataContext = (sender as FrameworkElement)?.DataContext;

                var extensionViewModel = dataContext as ExtensionItemViewModel;

                if (extensionViewModel == null ||
                    extensionViewModel.Id.IsNullOrWhiteSpace())
                {
                    return;
                }

                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("ManageExtensionDialog_DeletingExtension_"), async () =>
                {
                    // Removes this Id's entry from Extensions.xml in the extensions folder and
                    // saves the file. Any error while reading or writing the catalog becomes the
                    // localized update-failed message.
                    var extensionsFolderPath = FolderHelper.GetExtensionsFolderPath();

                    var catalogEntry = default(ExtensionCatalogEntry);

                    try
                    {
                        var catalog = new ExtensionCatalog(Path.Combine(extensionsFolderPath, "Extensions.xml"));

                        var definedExtensions = catalog.ReadExtensionsFromFile().ToList();

                        catalogEntry = definedExtensions.FirstOrDefault(c => c.ID == extensionViewModel.Id);

                        if (catalogEntry != null)
                        {
                            definedExtensions.Remove(catalogEntry);

                            catalog.SaveExtensionsToFile(definedExtensions.ToArray());
                        }
                    }
                    catch
                    {
                        throw new MessageException(ResourcesHelper.GetValue("_General_UnableToUpdateExtensionList_"));
                    }

                    // The unload is requested with the value 1500 even when the catalog has no
                    // entry for this Id.
                    await MainWindow.Current.ExtensionManager.UnloadExtensionAsync(extensionViewModel.Id, 1500);

                    // The folder is deleted only after the unload has been awaited, and only for
                    // an ID that was in the catalog. The folder name is the catalog ID.
                    if (catalogEntry != null)
                    {
                        try
                        {
                            var extensionFolderPath = Path.Combine(extensionsFolderPath, catalogEntry.ID);

                            if (Directory.Exists(extensionFolderPath))
                            {
                                Directory.Delete(extensionFolderPath, true);
                            }
                        }
                        catch (Exception)
                        {
                            throw new MessageException(ResourcesHelper.GetValue("_General_UnableToDeleteExtensionFolder_0_", catalogEntry.ID));
                        }
                    }
                })).Handle(() =>
                {
                    // Extensions known only locally (IsCustom) disappear from the list. Online
                    // ones stay but are reset to uninstalled, with no version and no data source
                    // definitions, so they can be installed again. UpdateView then re-sorts and
                    // rebinds.
                    if (extensionViewModel.IsCustom)
                    {
                        this.LoadedExtensions.Remove(extensionViewModel);
                    }
                    else
                    {
                        extensionViewModel.Installed = false;
                        extensionViewModel.Version = null;
                        extensionViewModel.CustomListDefinitionList = null;
                    }

                    this.UpdateView();
                });
            });
        }

        private void OnOpenDetailsPageButton_Click(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is FrameworkElement senderElement)
                {
                    // A custom extension is described in a text box built from its metadata and
                    // the data source definitions registered for its Id. Any other extension opens
                    // its DetailsUrl.
                    if (senderElement.DataContext is ExtensionItemViewModel extension && extension.IsCustom)
                    {
                        var customExtensionInfoText = new StringBuilder();

                        customExtensionInfoText.AppendLine($"The extension metadata:");

                        customExtensionInfoText.AppendLine();

                        customExtensionInfoText.AppendLine($"ID: {extension.Id}");
                        customExtensionInfoText.AppendLine($"Name: {extension.Name}");
                        customExtensionInfoText.AppendLine($"Description: {extension.Description}");

                        customExtensionInfoText.AppendLine();

                        bool hasInfos = false;

                        if (extension.Author.IsNotNullOrWhiteSpace())
                        {
                            customExtensionInfoText.AppendLine($"Author: {extension.Author}");
                            hasInfos = true;
                        }
                        if (extension.Company.IsNotNullOrWhiteSpace())
                        {
                            customExtensionInfoText.AppendLine($"Company: {extension.Company}");
                            hasInfos = true;
                        }
                        if (extension.Copyright.IsNotNullOrWhiteSpace())
                        {
                            customExtensionInfoText.AppendLine($"Copyright: {extension.Copyright}");
                            hasInfos = true;
                        }

                        if (hasInfos)
                        {
                            customExtensionInfoText.AppendLine();
                        }

                        // Each definition writes its ID, Name, Description, dynamic-function
                        // support and, if present, its functions, each level indented further. One
                        // definition with two functions gives "Data sources: 1", then a
                        // "Functions: 2" block with two name and description pairs.
                        var clds = MainWindow.Current.ExtensionManager.DefinitionID2CustomListDefinitionsMap[extension.Id];

                        if (clds != null && clds.Count > 0)
                        {
                            customExtensionInfoText.AppendLine($"Data sources: {clds.Count}");

                            foreach (CustomListDefinition cld in clds)
                            {
                                customExtensionInfoText.AppendLine($"  ID: {cld.ID}");
                                customExtensionInfoText.AppendLine($"  Name: {cld.Name}");
                                customExtensionInfoText.AppendLine($"  Description: {cld.Description}");
                                customExtensionInfoText.AppendLine($"  Dynamic Functions supported: {(cld.SupportsDynamicFunctions ? "Yes" : "No")}");

                                var funcs = cld.Functions;

                                if (funcs != null && funcs.Count > 0)
                                {
                                    customExtensionInfoText.AppendLine($"  Functions: {funcs.Count}");

                                    foreach (CustomListFunctionDefinition f in funcs)
                                    {
                                        customExtensionInfoText.AppendLine($"    Name: {f.Name}");
                                        customExtensionInfoText.AppendLine($"    Description: {f.Description}");
                                    }
                                }
                            }
                        }
                        else
                        {
                            customExtensionInfoText.AppendLine($"Data sources: 0");
                        }

                        MessageBoxHelper.Show(customExtensionInfoText.ToString(), MessageBoxDialog.MessageBoxType.Info, this, true, true);
                    }
                    else
                    {
                        ProcessHelper.OpenPath((senderElement.DataContext as ExtensionItemViewModel)?.DetailsUrl);
                    }
                }

                // Marks the click handled so it does not bubble up to the containing element.
                e.Handled = true;
            });
        }

        /// <summary>
        /// Starts with an empty list, replaces it with the online list when the internet check
        /// succeeds, then merges in every installed definition. Offline, only installed extensions
        /// appear.
        /// </summary>
        private async void LoadExtensions()
        {
            // Installed definitions are captured before the first await.
            var definitions = MainWindow.Current.ExtensionManager.SortedDefinitions;
            this.LoadedExtensions = new List<ExtensionItemViewModel>();
            
            (await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("General_LoadingExtensions"), async (_, cancellationToken) =>
                              {
                                  if (await InternetCheckerHelper.IsInternetAvailableAsync())
                                  {
                                      var githubExtensions = await GitHubExtensionHelper.DownloadExtensionListAsync(cancellationToken);

                                      // The online list replaces the property wholesale, so
                                      // anything added to the earlier empty list is discarded.
                                      this.LoadedExtensions = githubExtensions;
                                  }
                              }).ConfigureAwait(true))
                               .Handle(() =>
                               {
                                   // Guards against a null list from the download step before
                                   // merging.
                                   if (this.LoadedExtensions == null)
                                   {
                                       this.LoadedExtensions = new List<ExtensionItemViewModel>();
                                   }

                                   foreach (ExtensionDefinition definition in definitions)
                                   {
                                       // IDs are compared case-insensitively. An installed
                                       // extension that is also online is marked Installed and
                                       // given its definitions. One missing online becomes a new
                                       // view model flagged IsCustom.
                                       var existingOnlineExtension = this.LoadedExtensions.FirstOrDefault(extension => string.Equals(definition.ID, extension.Id, StringComparison.OrdinalIgnoreCase));

                                       if (existingOnlineExtension != null)
                                       {
                                           existingOnlineExtension.Installed = true;
                                           existingOnlineExtension.CustomListDefinitionList = this.GetCustomListDefinitionsOfExtension(existingOnlineExtension.Id);
                                       }
                                       else
                                       {
                                           existingOnlineExtension = ConvertExtensionToViewModel(definition);
                                           existingOnlineExtension.Installed = true;
                                           existingOnlineExtension.IsCustom = true;
                                           existingOnlineExtension.CustomListDefinitionList = this.GetCustomListDefinitionsOfExtension(existingOnlineExtension.Id);

                                           this.LoadedExtensions.Add(existingOnlineExtension);
                                       }

                                       // The online entry's Version wins; the installed
                                       // definition's version only fills a missing one.
                                       if (existingOnlineExtension != null && existingOnlineExtension.Version == null)
                                       {
                                           existingOnlineExtension.Version = definition.Version;
                                       }
                                   }

                                   this.UpdateView();
                               });
        }

        /// <summary>
        /// Copies the manager's definitions for the Id into a fresh ObservableCollection, so each
        /// view model owns its own collection. The collection is empty when the extension
        /// registered none.
        /// </summary>
        private ObservableCollection<CustomListDefinition> GetCustomListDefinitionsOfExtension(string extensionId)
        {
            var result = new ObservableCollection<CustomListDefinition>();

            var clds = MainWindow.Current.ExtensionManager.DefinitionID2CustomListDefinitionsMap[extensionId];

            if (clds.Count > 0)
            {
                result.AddRange(clds, false);
            }

            return result;
        }

        /// <summary>
        /// Installs from a local zip, or from a downloaded file when downloadUrl is given. The
        /// steps are: extract to a temp folder, validate Extension.xml, compare against any
        /// existing catalog entry and prompt, unload, replace the folder, load, save the catalog,
        /// update the view model. extensionInstalled and catalogEntry live outside the lambda so
        /// the Handle step refreshes the view only when an entry was read and the user did not
        /// decline.
        /// </summary>
        private async Task InstallExtension(string extensionZipFilePath = null, bool replaceWithoutConfirm = false, string downloadUrl = null, ExtensionItemViewModel selectedExtensionViewModel = null)
        {
            var extensionInstalled = true;
            var catalogEntry = default(ExtensionCatalogEntry);

            (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("ManageExtensionDialog_InstallingExtension_"), async () =>
                {
                    if (downloadUrl.IsNotNullOrEmpty())
                    {
                        // With a download URL, the package is first saved to a temporary file, and
                        // that file becomes the zip path extracted below.
                        extensionZipFilePath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());

                        using (WebClient webClient = new WebClient())
                        {
                            webClient.DownloadFile(downloadUrl, extensionZipFilePath);
                        }
                    }

                    var tempExtensionFolderPath = ExtensionPackageHelper.ExtractZipArchiveToTempFolder(extensionZipFilePath);

                    var extensionConfigFile = Path.Combine(tempExtensionFolderPath, "Extension.xml");

                    if (File.Exists(extensionConfigFile) == false)
                    {
                        throw new MessageException(ResourcesHelper.GetValue("ManageExtensionDialog_TheConfigurationFileExtension_xmlIsNotAvialable_"));
                    }

                    IList<ExtensionCatalogEntry> definedExtensions;

                    var newExtensionVersion = new Version(0, 0);

                    try
                    {
                        // Only the first entry of the package's Extension.xml is used. A missing
                        // version, or one Version.TryParse rejects, counts as 0.0.
                        definedExtensions = (new ExtensionCatalog(extensionConfigFile).ReadExtensionsFromFile() ?? Enumerable.Empty<ExtensionCatalogEntry>()).ToList();

                        catalogEntry = definedExtensions.FirstOrDefault();

                        if (catalogEntry != null)
                        {
                            if (Version.TryParse(catalogEntry.Version, out var a))
                            {
                                newExtensionVersion = a;
                            }
                        }
                    }
                    catch
                    {
                        throw new MessageException(ResourcesHelper.GetValue("ManageExtensionDialog_CannotProcessConfigurationFileExtension_xml_"));
                    }

                    // Best-effort removal of the extracted temp folder, called when the user
                    // declines a replace.
                    Action deleteExtensionTempFolderAction = () =>
                          {
                              try
                              {
                                  if (Directory.Exists(tempExtensionFolderPath))
                                  {
                                      Directory.Delete(tempExtensionFolderPath, true);
                                  }
                              }
                              catch
                              {
                              }
                          };

                    // The ID becomes a folder name under the extensions folder, so it must be a
                    // valid folder name; Path and Class must also be present. Any failure ends the
                    // install with the invalid-configuration message.
                    if (catalogEntry == null ||
                        catalogEntry.ID.IsNullOrWhiteSpace() ||
                        catalogEntry.ID.IsValidFolderName() == false ||
                        catalogEntry.Path.IsNullOrWhiteSpace() ||
                        catalogEntry.Class.IsNullOrWhiteSpace())
                    {
                        throw new MessageException(ResourcesHelper.GetValue("ManageExtensionDialog_TheConfigurationFileExtension_xmlIsNotValidOrNotAvailable_"));
                    }

                    var extensionsFolderPath = FolderHelper.GetExtensionsFolderPath();

                    try
                    {
                        var existingCatalogFile = Path.Combine(extensionsFolderPath, "Extensions.xml");
                        var extensionCatalog = new ExtensionCatalog(existingCatalogFile);

                        definedExtensions = extensionCatalog.ReadExtensionsFromFile().ToList();

                        var existingCatalogEntry = definedExtensions.FirstOrDefault(c => c.ID == catalogEntry.ID);

                        if (existingCatalogEntry != null)
                        {
                            var existingExtension = MainWindow.Current.ExtensionManager.LoadedExtensions?.FirstOrDefault(e => e.Definition.ID == existingCatalogEntry.ID);
                            // An installed entry whose extension is not loaded, or whose version
                            // does not parse, is compared as 0.1.
                            var existingExtensionVersion = new Version(0, 1);

                            if (existingExtension != null)
                            {
                                if (Version.TryParse(existingExtension.Definition.Version, out var a))
                                {
                                    existingExtensionVersion = a;
                                }
                            }

                            // The prompts are skipped entirely when replaceWithoutConfirm is true.
                            // A new 0.0 against an existing non-zero version (0.0 vs 1.2) asks
                            // about the missing version. A lower real version (1.0 vs 1.2) asks
                            // about the downgrade. Every other case, such as 1.3 vs 1.2 or 1.2 vs
                            // 1.2, asks whether to replace.
                            if (replaceWithoutConfirm == false)
                            {
                                var minimumVersion = new Version(0, 0);

                                if (newExtensionVersion <= existingExtensionVersion && newExtensionVersion == minimumVersion && existingExtensionVersion != minimumVersion)
                                {
                                    // Dispatcher.Invoke runs the confirmation on the window's
                                    // thread and returns true when the user declined. In that case
                                    // extensionInstalled is cleared, the temp folder is removed
                                    // and the install lambda returns.
                                    if (this.Dispatcher.Invoke(() =>
                                                               {
                                                                   if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ManageExtensionDialog_SelectedExtensionHasNoVersionButExistingHasAVersion_0_", existingExtensionVersion)) == false)
                                                                   {
                                                                       extensionInstalled = false;
                                                                       deleteExtensionTempFolderAction.Invoke();
                                                                       return true;
                                                                   }

                                                                   return false;
                                                               }) == true)
                                    {
                                        return;
                                    }
                                }
                                else if (newExtensionVersion < existingExtensionVersion && newExtensionVersion != minimumVersion)
                                {
                                    if (this.Dispatcher.Invoke(() =>
                                                               {
                                                                   if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ManageExtensionDialog_SelectedExtensionVersion_0_IsLessThan_1_", newExtensionVersion, existingExtensionVersion)) == false)
                                                                   {
                                                                       extensionInstalled = false;
                                                                       deleteExtensionTempFolderAction.Invoke();
                                                                       return true;
                                                                   }

                                                                   return false;
                                                               }) == true)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    if (this.Dispatcher.Invoke(() =>
                                                               {
                                                                   if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ManageExtensionDialog_TheExtensionIsAlreadyInstalled_DoYouWantToReplaceIt_")) == false)
                                                                   {
                                                                       extensionInstalled = false;
                                                                       deleteExtensionTempFolderAction.Invoke();
                                                                       return true;
                                                                   }

                                                                   return false;
                                                               }) == true)
                                    {
                                        return;
                                    }
                                }
                            }

                            // The old entry leaves the in-memory catalog list, and the running
                            // extension is unloaded before its folder is deleted below. Any
                            // exception in this try, including one from the unload, surfaces as
                            // the unable-to-read-extension-list message.
                            definedExtensions.Remove(existingCatalogEntry);

                            await MainWindow.Current.ExtensionManager.UnloadExtensionAsync(existingCatalogEntry.ID, 1500);
                        }
                    }
                    catch
                    {
                        throw new MessageException(ResourcesHelper.GetValue("ManageExtensionDialog_UnableToReadExtensionList_"));
                    }

                    var existingExtensionFolderPath = default(string);

                    try
                    {
                        // The target is <extensions>\<ID>. Any existing folder there is deleted
                        // entirely, then the extracted files are copied in, leaving out
                        // Extension.xml.
                        existingExtensionFolderPath = Path.Combine(extensionsFolderPath, catalogEntry.ID);

                        if (Directory.Exists(existingExtensionFolderPath))
                        {
                            Directory.Delete(existingExtensionFolderPath, true);
                        }
                    }
                    catch
                    {
                        throw new MessageException(ResourcesHelper.GetValue("_General_UnableToDeleteExtensionFolder_0_", catalogEntry.ID));
                    }

                    try
                    {
                        FolderHelper.CopyFolder(tempExtensionFolderPath, existingExtensionFolderPath, new[] { "Extension.xml" });
                    }
                    catch
                    {
                        throw new MessageException(ResourcesHelper.GetValue("ManageExtensionDialog_UnableToExtractExtensionFiles_"));
                    }

                    // The catalog Path is stored relative to the extensions folder by prefixing
                    // the ID folder, so ID "Shop" with Path "Shop.dll" gives "Shop\Shop.dll".
                    var destinationCatalogEntry = new ExtensionCatalogEntry
                                                  {
                                                      ID = catalogEntry.ID,
                                                      Path = Path.Combine(catalogEntry.ID, catalogEntry.Path),
                                                      Version = catalogEntry.Version,
                                                      Class = catalogEntry.Class,
                                                      Parameters = catalogEntry.Parameters
                                                  };

                    var extensionDefinition = await MainWindow.Current.ExtensionManager.LoadExtensionAsync(destinationCatalogEntry, extensionsFolderPath);

                    // When loading returns null, the copied folder is deleted best-effort after a
                    // 1500 ms delay, and the install stops before the catalog is saved, so
                    // Extensions.xml does not list the extension.
                    if (extensionDefinition == null)
                    {
                        await Task.Delay(1500);

                        try
                        {
                            if (Directory.Exists(existingExtensionFolderPath))
                            {
                                Directory.Delete(existingExtensionFolderPath, true);
                            }
                        }
                        catch
                        {
                        }

                        return;
                    }

                    // The new entry is appended to the list read from the existing catalog (the
                    // old entry was removed above), and the whole list is written back.
                    definedExtensions.Add(destinationCatalogEntry);

                    try
                    {
                        var catalog = new ExtensionCatalog(Path.Combine(extensionsFolderPath, "Extensions.xml"));
                        catalog.SaveExtensionsToFile(definedExtensions.ToArray());
                    }
                    catch
                    {
                        throw new MessageException(ResourcesHelper.GetValue("_General_UnableToUpdateExtensionList_"));
                    }

                    var displayExtension = default(ExtensionItemViewModel);

                    // An online install updates the clicked view model. A zip install reuses the
                    // list entry with the same ID or adds a new one, and either way marks it
                    // IsCustom.
                    if (selectedExtensionViewModel != null)
                    {
                        displayExtension = selectedExtensionViewModel;
                    }
                    else
                    {
                        var existingExension = this.LoadedExtensions.FirstOrDefault(evm => evm.Id == extensionDefinition.ID);

                        if (existingExension != null)
                        {
                            displayExtension = existingExension;
                        }
                        else
                        {
                            displayExtension = ConvertExtensionToViewModel(extensionDefinition);

                            this.LoadedExtensions.Add(displayExtension);
                        }

                        displayExtension.IsCustom = true;
                    }

                    displayExtension.Installed = true;

                    if (displayExtension.Version == null)
                    {
                        displayExtension.Version = extensionDefinition.Version;
                    }

                    // Definitions are refreshed from the manager after the load, so the
                    // extension's data sources can be picked through OnResultExtension.
                    displayExtension.CustomListDefinitionList = this.GetCustomListDefinitionsOfExtension(displayExtension.Id);

                    // Best-effort cleanup of the extracted temp folder; a failure here does not
                    // undo the install.
                    try
                    {
                        if (Directory.Exists(tempExtensionFolderPath))
                        {
                            Directory.Delete(tempExtensionFolderPath, true);
                        }
                    }
                    catch
                    {
                    }
                })).Handle(() =>
                {
                    if (extensionInstalled && catalogEntry != null)
                    {
                        this.UpdateView();
                    }
                });
        }

        /// <summary>
        /// Used for temporary zips, where a failed delete must not abort the surrounding operation.
        /// </summary>
        private void DeleteFileAndIgnoreIfFails(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Copies the definition's metadata only; callers set Installed, IsCustom and the data
        /// source definitions.
        /// </summary>
        private static ExtensionItemViewModel ConvertExtensionToViewModel(ExtensionDefinition extension)
        {
            return new ExtensionItemViewModel
            {
                Id = extension.ID,
                Name = extension.Name,
                Description = extension.Description,
                Version = extension.Version,
                MinVersion = extension.MinVersion,
                Author = extension.Author,
                Company = extension.Company,
                Copyright = extension.Copyright
            };
        }

        private void UpdateView()
        {
            // Installed extensions come first (descending order puts true before false), then
            // sorting is by Name. A new List is assigned and rebound because List<T> raises no
            // collection-change events, so in-place adds and removes only appear after this
            // rebind.
            this.LoadedExtensions = LoadedExtensions.OrderByDescending(p => p.Installed).ThenBy(p => p.Name).ToList();
            this.ExtensionsListView.ItemsSource = LoadedExtensions;

            // After rebinding, the list scrolls back to its first item whenever it has any.
            if (this.ExtensionsListView.Items.Count > 0)
            {
                this.ExtensionsListView.ScrollIntoView(this.ExtensionsListView.Items[0]);
            }
        }
    }
}
