using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Obdenix.Configurator.Services;
using Obdenix.Configurator.Windows;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.Configurator.Pages
{
    /// <summary>
    /// The raw configuration editor for both config files. A pending raw edit is applied as-is at save
    /// time, overriding all pending structured changes.
    /// </summary>
    public partial class RawEditorPage : Page
    {
        private readonly MainWindow _shell;
        /// <summary>
        /// True while the page itself sets EditorBox.Text, so that programmatic load is not taken
        /// for a user edit.
        /// </summary>
        private bool _switching;
        private bool _editingHub = true;

        public RawEditorPage(MainWindow shell, InstallationVm installation)
        {
            InitializeComponent();
            _shell = shell;

            bool hubExists = installation?.Hub != null;
            bool apiExists = installation?.Api != null;
            HubFileRadio.Visibility = hubExists ? Visibility.Visible : Visibility.Collapsed;
            ApiFileRadio.Visibility = apiExists ? Visibility.Visible : Visibility.Collapsed;

            if (!hubExists && !apiExists)
            {
                EditorBox.IsEnabled = false;
                ValidateButton.IsEnabled = false;
                ShowSecretsCheck.IsEnabled = false;
                MaskNote.Visibility = Visibility.Collapsed;
                StatusText.Text = "No installation selected.";
                return;
            }

            (hubExists ? HubFileRadio : ApiFileRadio).IsChecked = true;
        }

        private void File_Switched(object sender, RoutedEventArgs e)
        {
            _editingHub = HubFileRadio.IsChecked == true;
            var side = _editingHub ? _shell.Snapshot.Hub : _shell.Snapshot.Api;
            LoadEditor();
            // A missing file is reported before a parse error; a readable file clears the status.
            StatusText.Text = side?.Exists == false
                ? "The file does not exist yet. Tick Show secrets to enter its contents, then apply to create it."
                : side?.Parseable == false
                    ? "⚠ The file is currently broken: " + side.ParseError
                    : "";
            ValidateResultText.Text = "";
        }

        private void LoadEditor()
        {
            bool reveal = ShowSecretsCheck.IsChecked == true;
            _switching = true;
            // Loading content must not land on the undo stack: Ctrl+Z would otherwise "undo" the file
            // back to empty.
            EditorBox.IsUndoEnabled = false;
            // Secrets are unmasked only when revealed; in masked mode the box is also read-only,
            // so masked text can never be saved.
            EditorBox.Text = reveal ? RealText() : SecretMask.Mask(RealText());
            EditorBox.IsUndoEnabled = true;
            EditorBox.IsReadOnly = !reveal;
            _switching = false;

            if (reveal)
            {
                // While revealed the box is editable and shows plain text.
                ColorView.Visibility = Visibility.Collapsed;
                EditorBox.Visibility = Visibility.Visible;
            }
            else
            {
                // Masked (read-only) content is colorized: keys, strings, comments and literals get the
                // JSON colour scheme. An editable text box cannot colorize, so colorization and
                // editability are strictly linked - exactly one of the two views is visible.
                RenderColored(EditorBox.Text);
                EditorBox.Visibility = Visibility.Collapsed;
                ColorView.Visibility = Visibility.Visible;
            }
            MaskNote.Visibility = reveal ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Renders JSON text into the masked view, one coloured run per token, in a single paragraph
        /// without margins so no blank lines appear between the lines of the file.
        /// </summary>
        private void RenderColored(string text)
        {
            var paragraph = new Paragraph { Margin = new Thickness(0) };
            foreach (var token in JsonSyntax.Tokenize(text))
            {
                // Assumes the tokens cover the text contiguously, so the runs concatenated
                // reproduce the file exactly.
                paragraph.Inlines.Add(new Run(text.Substring(token.Start, token.Length))
                {
                    Foreground = BrushFor(token.Kind)
                });
            }
            var document = new FlowDocument(paragraph)
            {
                FontFamily = ColorView.FontFamily,
                FontSize = ColorView.FontSize,
                PagePadding = new Thickness(0),
                PageWidth = LongestLineWidth(text) + 24
            };
            ColorView.Document = document;
        }

        /// <summary>
        /// The widest line, measured with the same typeface the colorized view renders in, so every line
        /// fits the page without wrapping.
        /// </summary>
        private double LongestLineWidth(string text)
        {
            var typeface = new Typeface(ColorView.FontFamily, ColorView.FontStyle, ColorView.FontWeight, ColorView.FontStretch);
            // Measuring at the element's DPI keeps the width in step with the rendered text on
            // scaled displays.
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            double widest = 0;
            foreach (var line in text.Split('\n'))
            {
                // Lines are split on LF; the CR of CRLF files is trimmed so it adds no width.
                var formatted = new FormattedText(line.TrimEnd('\r'),
                    System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    typeface, ColorView.FontSize, Brushes.Black, pixelsPerDip);
                if (formatted.WidthIncludingTrailingWhitespace > widest)
                    widest = formatted.WidthIncludingTrailingWhitespace;
            }
            return widest;
        }

        private Brush BrushFor(JsonTokenKind kind)
        {
            // Each token kind has its own brush resource; plain text keeps ObdenixBodyTextBrush.
            string resourceKey = kind switch
            {
                JsonTokenKind.PropertyName => "JsonKeyBrush",
                JsonTokenKind.String => "JsonStringBrush",
                JsonTokenKind.Number => "JsonNumberBrush",
                JsonTokenKind.Literal => "JsonLiteralBrush",
                JsonTokenKind.Punctuation => "JsonPunctuationBrush",
                JsonTokenKind.Comment => "JsonCommentBrush",
                _ => null
            };
            // A missing resource falls back to the body brush rather than throwing.
            if (resourceKey != null && TryFindResource(resourceKey) is Brush tinted) return tinted;
            return (Brush)FindResource("ObdenixBodyTextBrush");
        }

        /// <summary>The text of the pending override if one exists, otherwise the installed file.</summary>
        private string RealText()
        {
            var side = _editingHub ? _shell.Snapshot.Hub : _shell.Snapshot.Api;
            var pending = _editingHub ? _shell.Pending.RawHubText : _shell.Pending.RawApiText;
            // An empty string is shown when neither a pending edit nor a file exists, which lets a
            // new file be typed.
            return pending ?? side?.RawText ?? "";
        }

        private void ShowSecrets_Toggled(object sender, RoutedEventArgs e)
        {
            // The CheckBox events are wired in XAML and can fire during InitializeComponent before
            // named elements exist.
            if (!IsLoaded && EditorBox == null) return;  // can fire while the page is still being built
            LoadEditor();
            ValidateResultText.Text = "";
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Read-only means masked mode, whose text must never become a pending edit.
            if (_switching || EditorBox.IsReadOnly) return;

            // A value that still contains the mask placeholders must not replace a pending edit.
            if (EditorBox.Text.Contains("••••••••")) return;

            // Every keystroke replaces the pending raw override, which then blocks structured
            // editing of this file.
            if (_editingHub) _shell.Pending.SetRawHubText(EditorBox.Text);
            else _shell.Pending.SetRawApiText(EditorBox.Text);
            ValidateResultText.Text = "";
        }

        private void Validate_Click(object sender, RoutedEventArgs e)
        {
            // In the masked view the real text is validated, not the masked one.
            bool valid = JsonConfigFile.TryParse(EditorBox.IsReadOnly ? RealText() : EditorBox.Text,
                out _, out string error);
            ValidateResultText.Text = valid ? "✓ Valid configuration JSON" : "✗ " + error;
            ValidateResultText.Foreground = valid
                ? new SolidColorBrush(Color.FromRgb(0x1A, 0x8A, 0x4A))
                : (Brush)Application.Current.FindResource("ObdenixDangerBrush");
        }
    }
}
