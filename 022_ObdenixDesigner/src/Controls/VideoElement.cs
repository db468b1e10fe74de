using System.Windows.Media.Imaging;

namespace Obdenix.Designer.Controls
{
    public  class VideoElement
    {
        public string Id { get; set; }

        public string Link { get; set; }

        public BitmapImage Source { get; set; }

        /// <summary>
        /// Falls back to "Unknown" when Id is null, so every item has a key; items without an Id
        /// share it.
        /// </summary>
        public string AutomationKey => Id ?? ("Unknown");
    }
}
