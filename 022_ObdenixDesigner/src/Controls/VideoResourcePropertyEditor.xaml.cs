/*
 * Resource property editor for video resources, passing true as the base's second argument.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class VideoResourcePropertyEditor : ResourcePropertyEditor
    {
        public VideoResourcePropertyEditor()
          : base(ResourceInfoTypes.Video, true)
        {
        }
    }
}
