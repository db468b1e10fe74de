namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Designer.Core;
    using Obdenix.Designer.DataModels;

    /// <summary>
    /// A view model implementing the <see cref="EditLiveTileBoxDialog"/> interface.
    /// </summary>
    internal class EditLiveTileBoxDialogViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Gets the <see cref="LiveTileBoxInfo"/> instance.
        /// </summary>
        public LiveTileBoxInfo TileBox { get; protected set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Create a instance of the <see cref="EditLiveTileBoxDialogViewModel"/>.
        /// </summary>
        public EditLiveTileBoxDialogViewModel(LiveTileBoxInfo tileBox)
        {
            // Unlike the other dialogs this one keeps the caller's tile box itself, so every edit
            // changes it directly.
            TileBox = Obdenix.ObjectExtensions.GetOrThrowIfNull(tileBox, nameof(tileBox));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Update the <see cref="LiveTileInfo"/> at the specified index.
        /// </summary>
        public void UpdateTile(int index, LiveTileInfo tile)
        {
            if (tile != null)
            {
                // The index is not checked here, so the caller must pass one that is in range.
                TileBox.Tiles[index] = tile;
            }
        }

        /// <summary>
        /// Copy the <see cref="LiveTileInfo"/> at the specified index.
        /// </summary>
        public void CopyTile(int index)
        {
            if (index >= 0 && index < TileBox.Tiles.Count)
            {
                // The copy is added to the end of the list, not placed next to the original.
                TileBox.Tiles.Add(TileBox.Tiles[index].Clone() as LiveTileInfo);
            }
        }

        /// <summary>
        /// Delete the <see cref="LiveTileInfo"/> at the specified index.
        /// </summary>
        public void DeleteTile(int index)
        {
            // An index outside the list is ignored without error.
            if (index >= 0 && index < TileBox.Tiles.Count)
            {
                TileBox.Tiles.RemoveAt(index);
            }
        }
        #endregion
    }
}
