using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

class PDFViewerMock : FrameworkElementMock
{
    /// <summary>
    /// Displays next page of the PDF document - as long as we are not already in the last page of PDF document
    /// </summary>
    [MockMethodSnippet("Loc PDFViewerMock_ShowNextPage")]
    public void ShowNextPage()
    {
    }
    
    /// <summary>
    /// Displays previous page of the PDF document - as long as we are not already on the first page of PDF document
    /// </summary>
    [MockMethodSnippet("Loc PDFViewerMock_ShowPreviousPage")]
    public void ShowPreviousPage()
    {
    }

    /// <summary>
    /// Refreshes the source of the PDF viewer control
    /// </summary>        
    [MockMethodSnippet("Loc _General_Refresh", "Loc _General_RefreshsTheSourceOfTheControl_")]
    public void Refresh()
    {
    }

    /// <summary>
    /// Gets or sets the source of the PDF viewer control - this can be a web address or the file name of an image from the design (e.g. background.pdf)
    /// </summary>        
    [MockDisplay("Loc _General_Source")]
    public string Source { get; set; }

    /// <summary>
    /// Gets the total count of pages in the PDF document 
    /// </summary>
    [MockDisplay("Loc PDFViewerMock_PageCount")]
    public int PageCount { get; }

    /// <summary>
    /// Gets or sets the page of the PDF document
    /// </summary>
    [MockDisplay("Loc _General_Page")]
    public int Page { get; set; }

    /// <summary>
    /// PDF file source of the image as Base64 encoded string (https://developer.mozilla.org/en-US/docs/Web/HTTP/Basics_of_HTTP/Data_URIs)
    /// </summary>
    [MockDisplay("Loc _General_Base64Document")]
    public string Base64Document { get; set; }
}
