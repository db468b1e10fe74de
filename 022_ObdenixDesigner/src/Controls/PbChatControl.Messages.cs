/*
 * Converts chat text into WPF inlines through the FormattedText attached property, which works on
 * a TextBlock or a RichTextBox. Paired element-reference tags become hyperlinks: a click walks up
 * the tree to the owning PbChatControl and raises ElementReferenceClicked there. Image references
 * become inline pictures that open in a modal window. In the remaining text, http(s) URLs become
 * links opened with ProcessHelper, and stray or unpaired reference tags are removed so they never
 * show as raw markup.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obdenix.Designer.Controls
{
    public partial class PbChatControl
    {
        /// <summary>
        /// The closing tag must repeat the whole "Type|Id", so for
        /// "&lt;Screen|S1&gt;Home&lt;/Screen|S1&gt;" group 1 is "Screen|S1" and group 2 is "Home".
        /// Singleline lets a caption span lines, and the lazy .*? stops at the first matching close
        /// tag.
        /// </summary>
        private static readonly Regex ElementReferenceRegex = new Regex(
            @"<((?:Control|DataSource|Dataflow|Variable|Flow|Screen|Resource|Script|Image)\|[^>]+)>(.*?)</\1>",
            RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Matches any single opening or closing reference tag, paired or not; it is applied only
        /// to text outside matched pairs.
        /// </summary>
        private static readonly Regex StrayTagRegex = new Regex(
            @"</?(?:Control|DataSource|Dataflow|Variable|Flow|Screen|Resource|Script|Image)\|[^>]*>",
            RegexOptions.Compiled);

        /// <summary>
        /// Every change of the value rebuilds the target's content from scratch through
        /// OnFormattedTextChanged.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(PbChatControl),
                new PropertyMetadata(null, OnFormattedTextChanged));

        public static string GetFormattedText(DependencyObject obj) => (string)obj.GetValue(FormattedTextProperty);
        public static void SetFormattedText(DependencyObject obj, string value) => obj.SetValue(FormattedTextProperty, value);

        private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InlineCollection inlines;
            if (d is TextBlock textBlock)
            {
                // A TextBlock is cleared and its own inline collection is reused.
                textBlock.Inlines.Clear();
                inlines = textBlock.Inlines;
            }
            else if (d is RichTextBox richTextBox)
            {
                // A RichTextBox gets a new FlowDocument with a single zero-margin paragraph each
                // time, replacing earlier content; the padding is zeroed again at Loaded priority,
                // after the new document has been attached.
                var chatMessagesParagraph = new Paragraph { Margin = new Thickness(0) };
                var msg = new FlowDocument(chatMessagesParagraph)
                {
                    PagePadding = new Thickness(0),
                };
                richTextBox.Document = msg;
                richTextBox.Dispatcher.BeginInvoke(new Action(() =>
                {
                    msg.PagePadding = new Thickness(0);
                }), DispatcherPriority.Loaded);

                inlines = chatMessagesParagraph.Inlines;
            }
            else
            {
                // Any other element type is left untouched.
                return;
            }

            var text = e.NewValue as string;
            // Null or empty text leaves the target empty: a cleared TextBlock or a new blank
            // document.
            if (string.IsNullOrEmpty(text)) return;

            // Extract element reference tags into link spans; the rest becomes plain (url-linked) runs.
            var parts = new List<(int Start, int Length, string Type, string Id, string Caption)>();
            foreach (Match m in ElementReferenceRegex.Matches(text))
            {
                // Splits on the first '|' only, so "Flow|a|b" gives type "Flow" and Id "a|b".
                var spec = m.Groups[1].Value.Split('|', 2);
                parts.Add((m.Index, m.Length, spec[0], spec.Length > 1 ? spec[1] : string.Empty, m.Groups[2].Value));
            }

            // PartIndex -1 marks plain text; any other value indexes parts. "See
            // <Screen|S1>Home</Screen|S1> now" yields ("See ", -1), ("Home", 0), (" now", -1).
            var segments = new List<(string Text, int PartIndex)>();
            var textStart = 0;
            for (var i = 0; i < parts.Count; i++)
            {
                var part = parts[i];
                if (part.Start > textStart)
                {
                    // A gap that is empty after stray tags are removed is dropped.
                    var gap = StrayTagRegex.Replace(text.Substring(textStart, part.Start - textStart), string.Empty);
                    if (gap.Length > 0) segments.Add((gap, -1));
                }
                segments.Add((part.Caption, i));
                textStart = part.Start + part.Length;
            }
            if (textStart < text.Length)
            {
                var tail = StrayTagRegex.Replace(text.Substring(textStart), string.Empty);
                if (tail.Length > 0) segments.Add((tail, -1));
            }

            foreach (var segment in segments)
            {
                if (segment.PartIndex < 0)
                {
                    AddTextWithLinks(inlines, segment.Text);
                    continue;
                }

                var part = parts[segment.PartIndex];
                // For Image references the Id is the picture URL and the caption is its fallback
                // text.
                if (part.Type == "Image")
                {
                    AddImageInline(inlines, part.Id, part.Caption);
                    continue;
                }

                // Tag keeps "Type|Id" for the click handler. The foreground is a resource
                // reference, so it follows theme resource changes.
                var link = new Hyperlink(new Run(part.Caption))
                {
                    TextDecorations = null,
                    Cursor = Cursors.Hand,
                    Tag = part.Type + "|" + part.Id,
                };
                link.SetResourceReference(TextElement.ForegroundProperty, "ChatControlHeaderForegroundBrush");
                link.Click += OnElementReferenceLinkClick;
                inlines.Add(link);
            }
        }

        /// <summary>
        /// A URL runs until whitespace, an angle bracket or a double quote.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"https?://[^\s<>""]+", RegexOptions.Compiled);

        private static void AddTextWithLinks(InlineCollection inlines, string text)
        {
            var last = 0;
            foreach (Match match in UrlRegex.Matches(text))
            {
                // Trailing punctuation is trimmed from the link. Because last advances only by the
                // trimmed length, a match ending in "x)." keeps ")." in the following plain run.
                var url = match.Value.TrimEnd('.', ',', ';', ':', '!', '?', ')', ']', '\'', '"');
                if (url.Length == 0) continue;

                if (match.Index > last)
                {
                    inlines.Add(new Run(text.Substring(last, match.Index - last)));
                }

                var link = new Hyperlink(new Run(url))
                {
                    Cursor = Cursors.Hand,
                    Tag = url,
                };
                link.SetResourceReference(TextElement.ForegroundProperty, "ChatControlHeaderForegroundBrush");
                link.Click += OnPlainUrlClick;
                inlines.Add(link);
                last = match.Index + url.Length;
            }

            if (last < text.Length)
            {
                inlines.Add(new Run(text.Substring(last)));
            }
        }

        private static void OnPlainUrlClick(object sender, RoutedEventArgs e)
        {
            // Opens the URL stored in the link's Tag.
            if (sender is Hyperlink hyperlink && hyperlink.Tag is string url)
            {
                Obdenix.Common.Helpers.ProcessHelper.OpenPath(url);
            }
        }

        private static void AddImageInline(InlineCollection inlines, string url, string caption)
        {
            // Only absolute URLs under a fixed help-site prefix are loaded as pictures; anything
            // else shows just the caption as text.
            if (!url.StartsWith("https://help.docs.example/", StringComparison.OrdinalIgnoreCase)
                || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                inlines.Add(new Run(caption));
                return;
            }

            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = uri;
            bitmap.EndInit();

            // MaxWidth with DownOnly shrinks wide images to 380 units but never enlarges small
            // ones.
            var image = new System.Windows.Controls.Image
            {
                Source = bitmap,
                MaxWidth = 380,
                Stretch = Stretch.Uniform,
                StretchDirection = System.Windows.Controls.StretchDirection.DownOnly,
                Margin = new Thickness(0, 6, 0, 2),
                Cursor = Cursors.Hand,
                ToolTip = string.IsNullOrWhiteSpace(caption) ? url : caption,
            };
            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);

            var container = new InlineUIContainer(image)
            {
                BaselineAlignment = BaselineAlignment.Bottom,
            };
            // If loading fails, the picture is swapped for the caption as plain text inside the
            // same container.
            image.ImageFailed += (_, _) => container.Child = new System.Windows.Controls.TextBlock { Text = caption };

            var link = new Hyperlink(container) { TextDecorations = null, Cursor = Cursors.Hand };
            link.Click += (_, _) => ShowImageModal(image.Source, caption);

            // A break goes before the picture only when content precedes it, and one always
            // follows, so the picture sits on its own line.
            if (inlines.Count > 0)
            {
                inlines.Add(new LineBreak());
            }
            inlines.Add(link);
            inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Opens a modal window sized to the picture, capped at 85% of the work area and owned by
        /// the main window when there is one. A left click or Escape closes it, and ShowDialog
        /// blocks until then. A null source opens nothing.
        /// </summary>
        private static void ShowImageModal(ImageSource source, string caption)
        {
            if (source == null) return;

            var image = new System.Windows.Controls.Image
            {
                Source = source,
                Stretch = Stretch.Uniform,
                StretchDirection = System.Windows.Controls.StretchDirection.DownOnly,
                Margin = new Thickness(12),
            };
            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);

            var window = new Window
            {
                Title = string.IsNullOrWhiteSpace(caption) ? "Peakbot" : caption,
                Content = image,
                Owner = System.Windows.Application.Current?.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = SystemParameters.WorkArea.Width * 0.85,
                MaxHeight = SystemParameters.WorkArea.Height * 0.85,
                Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x1E, 0x1E)),
                ShowInTaskbar = false,
                Cursor = Cursors.Hand,
            };
            window.MouseLeftButtonUp += (_, _) => window.Close();
            window.KeyDown += (_, keyArgs) =>
            {
                if (keyArgs.Key == Key.Escape) window.Close();
            };
            window.ShowDialog();
        }

        /// <summary>
        /// Static, so one handler serves every instance; the owning control is found at click time.
        /// A Tag without '|' is ignored.
        /// </summary>
        private static void OnElementReferenceLinkClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Hyperlink hyperlink) || !(hyperlink.Tag is string tag)) return;

            var parts = tag.Split('|', 2);
            if (parts.Length < 2) return;

            // Walk the (visual/logical) tree from the hyperlink up to the owning chat control and let it
            // deal with the element reference.
            DependencyObject node = hyperlink.Parent;
            while (node != null)
            {
                if (node is PbChatControl chatControl)
                {
                    chatControl.ElementReferenceClicked?.Invoke(parts[0], parts[1]);
                    return;
                }
                // When GetParentSafe returns null, FrameworkElement.Parent and then
                // TemplatedParent are tried. If no PbChatControl is found before the chain ends,
                // the click does nothing.
                node = GetParentSafe(node) ?? (node as FrameworkElement)?.Parent ?? (node as FrameworkElement)?.TemplatedParent;
            }
        }
    }
}
