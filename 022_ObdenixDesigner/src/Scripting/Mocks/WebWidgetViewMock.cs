using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class WebWidgetViewMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the HTML code of the web page that is displayed
        /// </summary>
        [MockDisplay("Loc _General_HTMLCode")]
        public string HTMLCode { get; set; }

        /// <summary>
        /// Gets or sets the time in which the Web Widget View control reloads the web page
        /// </summary>        
        [MockDisplay("Loc _General_RefreshTime")]
        public double RefreshTime { get; set; }

        /// <summary>
        /// The same Reload snippet and description as the web view control.
        /// </summary>
        [MockMethodSnippet("Loc _General_Reload", "Loc SnippetsCollection_ReloadDesc", "Reload()", "", "", ReturnType.Void)]
        public void Reload()
        {
        }
    }
}
