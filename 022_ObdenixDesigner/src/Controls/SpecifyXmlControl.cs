/*
 * Edits how an XML source is read: the element path, the row limit and the column list of the
 * bound ISpecifyXml object. Loading fills the form from the model, and FormToModel writes the path
 * and the limit back. The path button fetches the XML through FetchRawXmlFuncAsync and opens a
 * selection dialog. Confirming that dialog writes the chosen XPath only into the text box, but
 * replaces the model's columns at once.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Core;

namespace Obdenix.Designer.Controls;

internal partial class SpecifyXmlControl : UserControl
{
    private Window _parentWindow;

    public SpecifyXmlControl()
    {
        InitializeComponent();

        // At construction the control is usually not yet in a window, so OnLoaded looks up the
        // parent again.
        _parentWindow = DependencyObjectExtensions.GetParentOfBaseType<Window>(this);
    }

    public static readonly DependencyProperty XmlDataObjectProperty = DependencyProperty.Register(nameof(XmlDataObject), typeof(ISpecifyXml), typeof(SpecifyXmlControl));

    public ISpecifyXml XmlDataObject
    {
        get => (ISpecifyXml)GetValue(XmlDataObjectProperty);
        set => SetValue(XmlDataObjectProperty, value);
    }

    public FetchXmlDelegate FetchRawXmlFuncAsync { get; set; }

    public delegate Task<XElement> FetchXmlDelegate();

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ObjectExtensions.TryRun(this, () =>
        {
            _parentWindow = DependencyObjectExtensions.GetParentOfBaseType<Window>(this);

            PathTextBox.Text = XmlDataObject.ElementName;

            if (XmlDataObject is XmlListElementInfo listElement)
            {
                // Text stored in MaxItems that is not a number shows as 0.
                MaxRowsTextBox.MaxRows = int.TryParse(listElement.MaxItems, out var maxRows) ? maxRows : 0;
            }
            else if (XmlDataObject is QueryListElementAppliedStepParseTableFromXmlInfo appliedStep)
            {
                MaxRowsTextBox.MaxRows = appliedStep.MaxItems;
            }
        });
    }

    private async void OnPathButtonClickAsync(object sender, RoutedEventArgs args)
    {
        await ObjectExtensions.TryRunAsync(this, async () =>
        {
            await UpdateXPathAsync().ConfigureAwait(true);
        }).ConfigureAwait(true);
    }

    /// <summary>
    /// This is the only place PathTextBox reaches ElementName, so a path picked in the dialog is
    /// saved only when FormToModel runs.
    /// </summary>
    public void FormToModel()
    {
        XmlDataObject.ElementName = PathTextBox.Text;

        if (XmlDataObject is XmlListElementInfo xmlList)
        {
            xmlList.MaxItems = MaxRowsTextBox.MaxRows.ToString();
        }
        else if (XmlDataObject is QueryListElementAppliedStepParseTableFromXmlInfo qList)
        {
            qList.MaxItems = MaxRowsTextBox.MaxRows;
        }
    }

    private async Task UpdateXPathAsync()
    {
        // A null element ends the action silently, without the error message the JSON control can
        // show.
        var element = await FetchRawXmlFuncAsync().ConfigureAwait(true);
        if (element == null)
        {
            return;
        }

        // The dialog starts from the current columns; with none it gets a new empty collection,
        // which the model is not given on cancel.
        var dialog = new SelectXmlElementDialog(element, XmlDataObject.Columns ?? new ListElementColumnInfoCollection())
        {
            Owner = _parentWindow
        };

        // A null result (dialog closed) counts as cancel, like false.
        if (!dialog.ShowDialog().GetValueOrDefault())
        {
            return;
        }

        PathTextBox.Text = dialog.XPath;

        // The existing collection is cleared and refilled rather than replaced, so anything
        // holding a reference to it sees the new columns.
        XmlDataObject.Columns ??= new ListElementColumnInfoCollection();
        XmlDataObject.Columns.Clear();
        foreach (var col in dialog.Columns)
        {
            XmlDataObject.Columns.Add(col);
        }
    }
}
