// Stand-in for Syncfusion.PdfViewer.WPF (Syncfusion's PDF viewer; paid licence, not served): a plain
// control that takes a loaded document, knows its page count, current page and zoom, and renders
// nothing. No licence logic.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Syncfusion.Pdf.Parsing;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.PdfViewer")]

namespace Syncfusion.Windows.PdfViewer
{
    public enum ZoomMode { Default, FitPage, FitWidth }

    public class ZoomEventArgs : EventArgs
    {
        public double ZoomFactor { get; init; }
    }

    public class PdfDocumentView : Control
    {
        public delegate void DocumentLoadedEventHandler(object sender, EventArgs args);

        public PdfLoadedDocument LoadedDocument { get; private set; }
        public int PageCount => LoadedDocument?.PageCount ?? 0;
        public int CurrentPageIndex { get; private set; }
        public bool ShowScrollbar { get; set; } = true;
        public ZoomMode ZoomMode { get; set; }
        public double ZoomPercentage { get; private set; } = 100;

        public event DocumentLoadedEventHandler DocumentLoaded;
        public event EventHandler<ZoomEventArgs> ZoomChanged;

        public void Load(PdfLoadedDocument document)
        {
            LoadedDocument = document;
            CurrentPageIndex = document?.PageCount > 0 ? 1 : 0;
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Unload(bool cascade)
        {
            if (cascade) LoadedDocument?.Dispose();
            LoadedDocument = null;
            CurrentPageIndex = 0;
        }

        /// <summary>Index is 0-based; CurrentPageIndex is 1-based.</summary>
        public void GoToPageAtIndex(int index)
        {
            if (index >= 0 && index < PageCount) CurrentPageIndex = index + 1;
        }

        public void ZoomTo(double zoomPercentage)
        {
            ZoomMode = ZoomMode.Default;
            ZoomPercentage = zoomPercentage;
            ZoomChanged?.Invoke(this, new ZoomEventArgs { ZoomFactor = zoomPercentage });
        }
    }

    public class PdfViewerControl : PdfDocumentView
    {
    }
}
