using Obdenix.Designer.Core;
using System.Linq;

namespace Obdenix.Designer.Scripting.Mocks
{
    class ImageMock : FrameworkElementMock
    {
        /// <summary>
        /// Refreshes the source of the Image control
        /// </summary>        
        [MockMethodSnippet("Loc _General_Refresh", "Loc _General_RefreshsTheSourceOfTheControl_")]
        public void Refresh()
        {
        }

        /// <summary>
        /// Gets or sets the refresh time of the source, if the source is set to a webpage
        /// </summary>        
        [MockDisplay("Loc _General_RefreshTime")]
        public int RefreshTime { get; set; }

        /// <summary>
        /// Gets or sets the source of the Image control - this can be a web address or the file name of an image from the design (e.g. background.jpg)
        /// </summary>        
        [MockDisplay("Loc _General_Source")]
        public string Source { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether this image should stretch its size to fill the allocated space
        /// </summary>        
        [MockDisplay("Loc _General_Stretch")]
        public bool ImageStretch { get; set; }

        /// <summary>
        /// Gets or sets the image opacity - scale from 0 to 10 (0 = invisible, 10 = most-visible)
        /// </summary>        
        [MockDisplay("Loc _General_Opacity")]
        public int ImageOpacity { get; set; }

        /// <summary>
        /// Source of the image as Data-Url (https://developer.mozilla.org/en-US/docs/Web/HTTP/Basics_of_HTTP/Data_URIs)
        /// </summary>
        [MockDisplay("Loc _General_Base64Image")]
        public string Base64Image { get; set; }
    }
}
