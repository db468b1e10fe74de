using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Designer for a single tile, built on an empty LiveTileInfo model.
    /// </summary>
    internal class LiveTileDesigner : Designer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new control designer.
        /// </summary>
        public LiveTileDesigner()
            : base (new LiveTileInfo())
        {
        }

        #endregion
    }
}
