/*
 * Edits how a JSON source is read: the JSON path, full-path column naming, a row limit and rows to
 * skip, all stored on the bound ISpecifyJson object. When the control loads, the model values are
 * copied into the form, and FormToModel copies them back. The path button calls the
 * FetchTokenFuncAsync delegate, shows the JSON in a selection dialog and stores the chosen path.
 * An empty path is shown as "/" in the form and stored as an empty string.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal partial class SpecifyJsonControl : UserControl
{
    /// <summary>
    /// Resolved on load, once the control is inside a window, and used as the owner of the dialogs
    /// and error boxes.
    /// </summary>
    private Window _parentWindow;

    public SpecifyJsonControl()
    {
        InitializeComponent();

        ShowErrorMessages = true;
    }

    public static readonly DependencyProperty JsonDataObjectProperty = DependencyProperty.Register(nameof(JsonDataObject), typeof(ISpecifyJson), typeof(SpecifyJsonControl));

    public ISpecifyJson JsonDataObject
    {
        get => (ISpecifyJson)GetValue(JsonDataObjectProperty);
        set => SetValue(JsonDataObjectProperty, value);
    }

    /// <summary>
    /// Must be set before the path button is used, because UpdateJPathAsync calls it with no null
    /// check; returning null means no JSON is available.
    /// </summary>
    public FetchTokenDelegate FetchTokenFuncAsync { get; set; }

    public delegate Task<JToken> FetchTokenDelegate();

    /// <summary>
    /// Set to true by the constructor; when false, a failed fetch does nothing visible.
    /// </summary>
    public bool ShowErrorMessages { get; set; }

    /// <summary>
    /// JsonDataObject must already be bound by now; TryRun wraps the body, so an error here goes to
    /// its handling.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ObjectExtensions.TryRun(this, () =>
        {
            _parentWindow = DependencyObjectExtensions.GetParentOfBaseType<Window>(this);

            JPathTextBox.Text = AsJPath(JsonDataObject.JPath);
            UseFullPathForColumnNamingCheckBox.IsChecked = JsonDataObject.UseFullPathForColumnNaming;

            if (JsonDataObject is JSonListElementInfo listElement)
            {
                // The list element stores MaxItems as text, so text that is not a number shows as
                // 0 rows.
                MaxRowsTextBox.MaxRows = int.TryParse(listElement.MaxItems, out var maxRows) ? maxRows : 0;
            }
            else if (JsonDataObject is QueryListElementAppliedStepParseTableFromJsonInfo appliedStep)
            {
                MaxRowsTextBox.MaxRows = appliedStep.MaxItems;
            }

            // Invariant culture keeps the number free of culture-specific grouping, for example
            // 1000 rather than "1,000".
            SkipRowsTextBox.Text = JsonDataObject.SkipRows.ToString(CultureInfo.InvariantCulture);
        });
    }

    private async void OnJPathButtonClickAsync(object sender, RoutedEventArgs args)
    {
        await ObjectExtensions.TryRunAsync(this, async () =>
        {
            await UpdateJPathAsync().ConfigureAwait(true);
        }).ConfigureAwait(true);
    }

    /// <summary>
    /// Reverses AsJPath, so a form showing "/" writes an empty JPath, while other text is stored as
    /// typed.
    /// </summary>
    public void FormToModel()
    {
        JsonDataObject.JPath = CleanJPath(JPathTextBox.Text);
        JsonDataObject.UseFullPathForColumnNaming = UseFullPathForColumnNamingCheckBox.IsChecked.GetValueOrDefault();

        if (JsonDataObject is JSonListElementInfo listElement)
        {
            listElement.MaxItems = MaxRowsTextBox.MaxRows.ToString();
        }
        else if (JsonDataObject is QueryListElementAppliedStepParseTableFromJsonInfo appliedStep)
        {
            appliedStep.MaxItems = MaxRowsTextBox.MaxRows;
        }

        // Text that is not an integer, such as "abc" or an empty box, is stored as 0.
        JsonDataObject.SkipRows = int.TryParse(SkipRowsTextBox.Text, out var skipRows) ? skipRows : 0;
    }

    private async Task UpdateJPathAsync()
    {
        var token = await FetchTokenFuncAsync().ConfigureAwait(true);
        if (token == null)
        {
            if (ShowErrorMessages)
            {
                MessageBoxHelper.ShowError(_parentWindow, ResourcesHelper.GetValue("SpecifyJsonControl_NoJsonDataCouldBeLoaded"));
            }

            return;
        }

        // The current text is kept so that a cancelled dialog can put the form and the model back
        // to what the user had typed.
        var oldJPath = JPathTextBox.Text;

        // The box is refreshed from the model before the dialog opens, so it matches the stored
        // path while the dialog is shown.
        JPathTextBox.Text = AsJPath(JsonDataObject.JPath);

        var dialog = new SelectJSonElementDialog(token)
        {
            Owner = _parentWindow
        };

        if (dialog.ShowDialog() != true)
        {
            // On cancel the old text goes back into the box, and the model gets that text
            // unchanged, without the "/" conversion done in FormToModel.
            JPathTextBox.Text = AsJPath(oldJPath);
            JsonDataObject.JPath = oldJPath;

            return;
        }

        JsonDataObject.JPath = dialog.JPath;
        JPathTextBox.Text = AsJPath(JsonDataObject.JPath);
    }

    /// <summary>
    /// Whitespace or null becomes "/", for example "" becomes "/" and "$.items" stays "$.items".
    /// </summary>
    public static string AsJPath(string path)
    {
        return !string.IsNullOrWhiteSpace(path) ? path : "/";
    }

    private static string CleanJPath(string path)
    {
        return !path.Equals("/", StringComparison.InvariantCulture) ? path : string.Empty;
    }

    /// <summary>
    /// Copies the text into the model straight away, then normalises the box, so clearing it shows
    /// "/" again.
    /// </summary>
    private void OnJPathTextBoxInputChanged(object sender, RoutedEventArgs e)
    {
        // this is just to trigger any 'chanded event' in the datamodel - so that the preview is refreshed
        JsonDataObject.JPath = JPathTextBox.Text;
        JPathTextBox.Text = AsJPath(JsonDataObject.JPath);
    }
}
