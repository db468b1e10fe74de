/*
 * Shows the tags of an EtherNet/IP connection for one program, or for the controller scope when
 * the program name is empty, and lets the user filter them by name and tick the ones to use. On
 * load it either reuses a passed-in tag map or reads tags through ReloadAsync, and both paths end
 * in ApplyFilter, which rebuilds the list the grid shows. Tags named in the already-used
 * collection start ticked. Select-all acts only on the rows left by the filter, while OK reads the
 * full map, so ticked rows hidden by the filter still end up in UsedTags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using libplctag.DataTypes;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for BrowseTagsDialog.xaml.
    /// </summary>
    public partial class BrowseTagsDialog
    {
        /// <summary>
        /// Same instance for the dialog's lifetime because it is the grid's ItemsSource;
        /// ApplyFilter clears and refills it in place instead of replacing it.
        /// </summary>
        private readonly List<EthernetIpTagBrowserMapping> _filteredTagMap;
        /// <summary>
        /// Full tag list, null until load when no cache was passed; ReloadAsync clears and refills
        /// this same list.
        /// </summary>
        private List<EthernetIpTagBrowserMapping> _tagMap;
        /// <summary>
        /// While true, both select-all handlers return without changing any tick.
        /// </summary>
        private bool _ignoreSelectAllCheckBox;
        /// <summary>
        /// Never null after construction; used to pre-tick rows and to spot previously used tags
        /// that a reload no longer finds.
        /// </summary>
        private EthernetIpTagInfoCollection _previousUsedTags;
        private EthernetIpConnectionInfo _connection;
        private string _programName;

        /// <summary>
        /// All tags that can be used by an Allen Bradley element
        /// </summary>
        internal List<EthernetIpTagBrowserMapping> TagMap => _tagMap;

        /// <summary>
        /// Tags that are used for the new Allen Bradley element
        /// </summary> 
        internal EthernetIpTagInfoCollection UsedTags { get; set; }

        /// <summary>
        /// Instance of a tag browsing dialog
        /// </summary>
        /// <param name="connection">Connection information</param>
        /// <param name="programName">Programm name (empty if not correct)</param>
        /// <param name="tags">Tags that are already in use</param>
        internal BrowseTagsDialog(EthernetIpConnectionInfo connection, string programName, EthernetIpTagInfoCollection tags) : this(connection, programName, tags, null)
        {
        }

        /// <summary>
        /// Instance of a tag browsing dialog
        /// </summary>
        /// <param name="connection">Connection information</param>
        /// <param name="programName">Programm name (empty if not correct)</param>
        /// <param name="tags">Tags that are already in use</param>
        /// <param name="tagMap">Cached tags (e.g. from a previous connection to a controller)</param>
        internal BrowseTagsDialog(EthernetIpConnectionInfo connection, string programName, EthernetIpTagInfoCollection tags, List<EthernetIpTagBrowserMapping> tagMap)
        {
            InitializeComponent();

            _ignoreSelectAllCheckBox = false;
            _connection = connection;
            // programName must not be null; trimming makes a blank name count as empty, which
            // selects the controller-tags heading on load.
            _programName = programName.Trim();
            _previousUsedTags = tags ?? new EthernetIpTagInfoCollection();
            // Kept by reference, so ReloadAsync later clearing it also empties the caller's list.
            _tagMap = tagMap;

            _filteredTagMap = new List<EthernetIpTagBrowserMapping>();
            // Starts empty and is filled only by the OK handler.
            UsedTags = new EthernetIpTagInfoCollection();            
        }

        private async void OnLoadedAsync(object sender, RoutedEventArgs args)
        {
            this.TryRunAsync(async () =>
            {
               
                ProgramTextBlock.Text = !string.IsNullOrEmpty(_programName) ? ResourcesHelper.GetValue("BrowseTagsDialog_Progam") + ": " + _programName : ResourcesHelper.GetValue("BrowseTagsDialog_ControllerTags");

                // A missing or empty cache leads to a fresh read; the new list is created first
                // because ReloadAsync calls Clear and Add on it.
                if (_tagMap == null || !_tagMap.Any())
                {
                    _tagMap = [];
                    await ReloadAsync().ConfigureAwait(true);
                } else
                {
                    ApplyFilter();
                }
                    
                TagsGrid.ItemsSource = _filteredTagMap;
            }).ConfigureAwait(false);
        }

        private async void OnReloadButtonClickAsync(object sender, RoutedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                await ReloadAsync().ConfigureAwait(false);
            });
        }

        private void OnSearchTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                ApplyFilter();
            });
        }

        private void OnSearchTextBoxKeyDown(object sender, KeyEventArgs args)
        {
            this.TryRun(() =>
            {
                // Escape closes only after confirmation; declining marks the key handled so
                // nothing else acts on it.
                if (args.Key == Key.Escape)
                {
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_DoYouReallyWantToCloseTheDialog_AllChangesWillBeLost_")))
                        DialogResult = false;
                    else
                        args.Handled = true;
                }
                else if (args.Key == Key.Enter){
                    // Enter is consumed here so it goes no further up the route.
                    args.Handled = true;
                }
            });
        }

        private void OnFilterClearButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                SearchTextBox.Text = string.Empty;
            });
        }

        private void OnSelectAllCheckBoxChecked(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (_ignoreSelectAllCheckBox)
                    return;

                // Only rows matching the current search are ticked; hidden rows keep their state.
                foreach (var tag in _filteredTagMap)
                {
                    tag.IsUsed = true;
                }
            });
        }

        private void OnSelectAllCheckBoxUnchecked(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (_ignoreSelectAllCheckBox)
                    return;

                foreach (var tag in _filteredTagMap)
                {
                    tag.IsUsed = false;
                }
            });
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {                
                // Reads the whole map, not the filtered list, so the search text does not affect
                // what is returned.
                foreach (var m in _tagMap.Where(t => t.IsUsed))
                {
                    UsedTags.Add(new EthernetIpTagInfo()
                    {
                        Name = m.Name,
                        DataType = m.DataType,
                        ArrayDimensions = m.ArrayDimensions
                    });
                }
                
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }

        private async Task ReloadAsync(bool showWarning = false)
        {
            // Without a connection nothing is read and the map stays as it was, empty on first
            // load.
            if (_connection == null)
                return;

            // Cleared before reading, so a failed read leaves the grid with no tags.
            _tagMap.Clear();                
                
            // When the loading run reports failure through Handle, the method stops before the
            // missing-tag check and the filter.
            if (!(await (TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_Loading_"),
                async () =>
                {
                    foreach (var tag in _connection.GetTags(_programName))
                    {
                        // Controller dimensions are cast to int for the mapping.
                        var dimensions = tag.Dimensions.Select(d => (int)d).ToArray();
                        _tagMap.Add(new EthernetIpTagBrowserMapping(
                            tag.Name,
                            EthernetIpHelper.ConvertFromCipType(tag.Type),
                            _previousUsedTags.Any(t => t.Name.Equals(tag.Name)),
                            dimensions
                            ));
                    }
                }).ConfigureAwait(true)).Handle()))
            {
                return;
            }

            // Example: previously used A and B, loaded A and C; B is missing, so the user is
            // asked, and declining closes the dialog with a false result.
            if (_previousUsedTags.Where(t => !_tagMap.Any(m => m.Name.Equals(t.Name))).Any() &&
                    !MessageBoxHelper.Confirm(this,
                        ResourcesHelper.GetValue("BrowseTagsDialog_ThereAreTagsThatAreNotPresentInTheCurrentlySearchedProgram_T")))
            {
                DialogResult = false;
                return;
            }

            ApplyFilter();
        }

        private void ApplyFilter()
        {
            if (_tagMap == null)
                return;

            // Tolerates a missing text box; an empty search keeps every tag.
            var search = SearchTextBox?.Text ?? string.Empty;

            _filteredTagMap.Clear();
            foreach (var tag in _tagMap)
            {
                // Case-insensitive substring match: "mot" becomes "MOT" and matches "Motor_Speed".
                if (string.IsNullOrEmpty(search) || tag.Name.ToUpperInvariant().Contains(search.ToUpperInvariant()))
                    _filteredTagMap.Add(tag);
            }

            // The list raises no change notifications, so the grid's layout and view are refreshed
            // explicitly to show the new rows.
            TagsGrid.UpdateLayout();
            
            TagsGrid.View?.Refresh();            
        }

        /// <summary>
        /// Hands over a mouse wheel event to the containing control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandoverMouseWheel(object sender, MouseWheelEventArgs args)
        {
            // Any exception while forwarding is swallowed, leaving the wheel event marked handled
            // or not as it was at that point.
            try
            {
                if (!args.Handled)
                {
                    // The original event is marked handled and a copy is raised on the parent, so
                    // the wheel scrolls the outer container instead of stopping at the inner
                    // control.
                    args.Handled = true;
                    var eventArg = new MouseWheelEventArgs(args.MouseDevice, args.Timestamp, args.Delta)
                    {
                        RoutedEvent = MouseWheelEvent,
                        Source = sender
                    };

                    // The parent is taken from the sender as a Panel or else as a Control; for any
                    // other sender nothing is raised.
                    var uiElement = (sender as Panel)?.Parent as UIElement ?? (sender as Control)?.Parent as UIElement;
                    uiElement?.RaiseEvent(eventArg);
                }
            }
            catch 
            {
            }
        }
    }
}
