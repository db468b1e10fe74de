/*
 * Keeps the tab strip's items in step with the main view model's document collection. Any
 * structural change to Documents discards and recreates every tab, numbering positions from 1.
 * Changes to the active document, paths, title or change flag only refresh titles and active
 * flags. Activating and closing a tab go through the main window, and dropping a dragged tab moves
 * the underlying document, which then triggers a rebuild.
 */
using GongSolutions.Wpf.DragDrop;
using Obdenix.Designer.Core;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;

namespace Obdenix.Designer.ViewModels
{
    /// <summary>
    /// Drives the tab strip and bridges it to <see cref="MainWindowViewModel.Documents"/>.
    /// </summary>
    sealed class TabSessionViewModel : ViewModelBase, IDropTarget
    {
        private readonly MainWindowViewModel _viewModel;
        private readonly MainWindow _window;
        private bool _isStripVisible = true;

        public TabSessionViewModel(MainWindowViewModel viewModel, MainWindow window)
        {
            // Both dependencies are required; a null argument throws before any event subscription
            // happens.
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _window = window ?? throw new ArgumentNullException(nameof(window));

            NewTabCommand = new RelayCommand(_ => _window.OpenProjectInNewTab());
            ActivateTabCommand = new RelayCommand(p => OnActivateTab(p as DesignerTabItem));
            CloseTabCommand = new RelayCommand(p => OnCloseTab(p as DesignerTabItem));

            _viewModel.Documents.CollectionChanged += OnDocumentsChanged;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;

            // Fills the strip once for the documents already present, since the handlers only
            // react to later changes.
            Rebuild();
        }

        #region Bindable state
        public System.Collections.ObjectModel.ObservableCollection<DesignerTabItem> Tabs { get; }
            = new System.Collections.ObjectModel.ObservableCollection<DesignerTabItem>();

        public System.Windows.Visibility StripVisibility
            => _isStripVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        /// <summary>Show or hide the tab strip.</summary>
        public void SetVisible(bool visible)
        {
            // The notification is raised only when the visibility actually changes.
            if (_isStripVisible != visible)
            {
                _isStripVisible = visible;
                RaisePropertyChanged(nameof(StripVisibility));
            }
        }
        #endregion

        #region Commands
        public ICommand NewTabCommand { get; }
        public ICommand ActivateTabCommand { get; }
        public ICommand CloseTabCommand { get; }
        #endregion

        #region Synchronisation with MainWindowViewModel
        private void OnDocumentsChanged(object sender, NotifyCollectionChangedEventArgs e)
            => Rebuild();

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These properties can change a tab's title or which tab is active without altering
            // the collection, so refreshing the existing tabs is enough.
            if (e.PropertyName == nameof(MainWindowViewModel.ActiveDocument)
                || e.PropertyName == nameof(MainWindowViewModel.PackageFolderPath)
                || e.PropertyName == nameof(MainWindowViewModel.ObdenixHubFilePath)
                || e.PropertyName == nameof(MainWindowViewModel.ApplicationTitle)
                || e.PropertyName == nameof(MainWindowViewModel.HasChanges))
            {
                UpdateActiveStates();
            }
        }

        /// <summary>Creates the tab list from scratch after structural changes.</summary>
        public void Rebuild()
        {
            Tabs.Clear();
            var position = 1;
            foreach (var document in _viewModel.Documents)
            {
                var tab = new DesignerTabItem(document);
                tab.SetPosition(position++);
                Tabs.Add(tab);
            }
            UpdateActiveStates();
        }

        private void UpdateActiveStates()
        {
            foreach (var tab in Tabs)
            {
                tab.RefreshTitle();
                // Reference equality marks only the tab wrapping the active document and clears
                // the flag on all others.
                tab.IsActive = ReferenceEquals(tab.Document, _viewModel.ActiveDocument);
            }
        }

        private async void OnActivateTab(DesignerTabItem item)
        {
            // Clicking the already active tab does nothing, so no switch is started.
            if (item == null || ReferenceEquals(item.Document, _viewModel.ActiveDocument))
            {
                return;
            }
            await _window.SwitchToDocumentAsync(item.Document);
        }

        private async void OnCloseTab(DesignerTabItem item)
        {
            if (item != null)
            {
                await _window.CloseDocumentTab(item.Document);
            }
        }
        #endregion

        #region Drag & drop (reorder)
        public void DragOver(IDropInfo dropInfo)
        {
            // Only tab items get the insert adorner and the move effect; other payloads leave the
            // drop info untouched.
            if (dropInfo?.Data is DesignerTabItem)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (!(dropInfo?.Data is DesignerTabItem item))
            {
                return;
            }

            var documents = _viewModel.Documents;
            var oldIndex = documents.IndexOf(item.Document);
            // A tab whose document is no longer in the collection is ignored.
            if (oldIndex < 0)
            {
                return;
            }

            var newIndex = dropInfo.InsertIndex;
            if (oldIndex < newIndex)
            {
                newIndex--;                          // compensate the removal of the old position
            }
            // Example with four documents: dragging the first to insert index 3 gives 2 after the
            // compensation, and an insert index past the end is clamped to 3.
            newIndex = Math.Max(0, Math.Min(newIndex, documents.Count - 1));

            if (newIndex != oldIndex)
            {
                // The CollectionChanged handler rebuilds the strip afterwards.
                documents.Move(oldIndex, newIndex);
            }
        }
        #endregion

        public void Dispose()
        {
            // Detaches the handlers subscribed in the constructor so the main view model stops
            // calling into this instance.
            _viewModel.Documents.CollectionChanged -= OnDocumentsChanged;
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
    }
}
