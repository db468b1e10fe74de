using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// RefreshTime is a double here, while ImageMock uses an int.
    /// </summary>
    class WebViewMock : FrameworkElementMock
    {
     
        /// <summary>
        /// Gets or sets the URL of the web page that is displayed
        /// </summary>
        [MockDisplay("Loc _General_URL")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the time in which the Web Viewer control reloads the web page
        /// </summary>        
        [MockDisplay("Loc _General_RefreshTime")]
        public double RefreshTime { get; set; }

        /// <summary>
        /// Gets or sets the zoom level of the web page
        /// </summary>        
        [MockDisplay("Loc _General_Zoom")]
        public int Zoom { get; set; }

        /// <summary>
        /// Gets or sets the horizontal scrolling of the web page
        /// </summary>        
        [MockDisplay("Loc _General_HorizontalScroll")]
        public int HScroll { get; set; }

        /// <summary>
        /// Gets or sets the vertical scrolling of the web page    
        /// </summary>        
        [MockDisplay("Loc _General_VerticalScroll")]
        public int VScroll { get; set; }


        /// <summary>
        /// The snippet inserts Reload() with a capital R, unlike the lowercase snippets used by
        /// other controls.
        /// </summary>
        [MockMethodSnippet("Loc _General_Reload", "Loc SnippetsCollection_ReloadDesc", "Reload()", "", "", ReturnType.Void)]
        public void Reload()
        {
        }
    }
}
