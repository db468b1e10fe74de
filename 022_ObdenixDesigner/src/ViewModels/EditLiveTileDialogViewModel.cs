/*
 * Serves the live tile editing dialog. It keeps the tile's width and height, works on a clone of
 * the given tile, and exposes the tile's tree for the explorer. Its commands do no work
 * themselves: each only raises a matching handler field that the dialog supplies, and the control
 * commands pass their parameter wrapped in TreeViewItemEventArgs. Whether undo, redo and the
 * ordering commands can run is read from the dialog's static Current instance, so that instance
 * must exist whenever these commands are queried.
 */
namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Designer.Core;
    using Obdenix.Designer.DataModels;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    /// <summary>
    /// A view model implementing the <see cref="EditLiveTileDialog"/> interface.
    /// </summary>
    internal class EditLiveTileDialogViewModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<TreeViewNodeItem> _tileExplorerItems;

        #endregion

        #region Increase Commands

        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }
        public ICommand DeleteControlCommand { get; }
        public ICommand ShowHideControlCommand { get; }
        public ICommand LockUnlockControlCommand { get; }
        public ICommand BringControlToFrontCommand { get; }
        public ICommand SendControlToBackCommand { get; }

        #endregion

        #region Increase Properties

        public double TileWidth { get; protected set; }
        public double TileHeight { get; protected set; }
        public LiveTileInfo Tile { get; set; }

        public ObservableCollection<TreeViewNodeItem> TileExplorerItems
        {
            get
            {
                return _tileExplorerItems;
            }
            set
            {
                SetProperty(value, ref _tileExplorerItems, "TileExplorerItems");
            }
        }

        #endregion

        #region Increase Events

        /// <summary>
        /// These are public delegate fields rather than events, so subscribers attach with += and
        /// any code holding the view model can also replace or invoke them.
        /// </summary>
        public EventHandler UndoCommandExecuted;
        public EventHandler RedoCommandExecuted;
        public TreeViewItemEventHandler DeleteControlCommandExecuted;
        public TreeViewItemEventHandler ShowHideControlCommandExecuted;
        public TreeViewItemEventHandler LockUnlockControlCommandExecuted;
        public TreeViewItemEventHandler BringControlToFrontCommandExecuted;
        public TreeViewItemEventHandler SendControlToBackCommandExecuted;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a instance of the view model.
        /// </summary>
        public EditLiveTileDialogViewModel(double tileWidth, double tileHeight, LiveTileInfo tile)
        {
            TileWidth = tileWidth;
            TileHeight = tileHeight;
            // A null tile throws; otherwise the value kept is what Clone returns, not the caller's
            // object.
            Tile = Obdenix.ObjectExtensions.GetOrThrowIfNull(tile, nameof(tile)).Clone() as LiveTileInfo;

            UndoCommand = new RelayCommand(p => RaiseEventHandler(UndoCommandExecuted), c => EditLiveTileDialog.Current.UndoBlock.CanUndo);
            RedoCommand = new RelayCommand(p => RaiseEventHandler(RedoCommandExecuted), c => EditLiveTileDialog.Current.UndoBlock.CanRedo);

            // These three commands get no can-execute predicate, and the parameter p is passed
            // through as given.
            DeleteControlCommand = new RelayCommand(p => RaiseEventHandler(DeleteControlCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowHideControlCommand = new RelayCommand(p => RaiseEventHandler(ShowHideControlCommandExecuted, new TreeViewItemEventArgs(p)));
            LockUnlockControlCommand = new RelayCommand(p => RaiseEventHandler(LockUnlockControlCommandExecuted, new TreeViewItemEventArgs(p)));

            // Bring-to-front and send-to-back are allowed only while IsSingleSelection on the
            // dialog's designer returns true.
            BringControlToFrontCommand = new RelayCommand(p => RaiseEventHandler(BringControlToFrontCommandExecuted, new TreeViewItemEventArgs(p)), c => EditLiveTileDialog.Current.Designer.IsSingleSelection());
            SendControlToBackCommand = new RelayCommand(p => RaiseEventHandler(SendControlToBackCommandExecuted, new TreeViewItemEventArgs(p)), c => EditLiveTileDialog.Current.Designer.IsSingleSelection());
        }

        #endregion

        #region Methods

        public void CreateNewTile(LiveTileInfo tile)
        {
            Obdenix.ObjectExtensions.ThrowIfNull(tile, "tile");
            // Replaces the whole explorer collection, through the property setter, with one root
            // node built from the tile; Tile itself is not changed.
            TileExplorerItems = new ObservableCollection<TreeViewNodeItem>() { tile.ToTreeViewNode() };
        }

        #endregion
    }
}
