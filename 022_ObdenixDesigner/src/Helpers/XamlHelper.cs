/*
 * Parses designer XAML fragments by wrapping them in a Grid or DataTemplate root that declares the
 * WPF, x:, controls and Syncfusion chart namespaces, then reading them with XamlReader. The Try
 * methods turn any exception into an error message, and the plain methods return null instead. The
 * remaining helpers pull binding names from XAML text, rewrite XAML between desktop and UWP forms,
 * copy font and foreground setters from a Style onto controls, render a XAML drawing to a bitmap,
 * and write MultiBinding markup for query lists whose bindings carry user parameters.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Controls.Runtime;
using Obdenix.Runtime.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Obdenix.Designer.Helpers;

internal static class XamlHelper
{
    public static FrameworkElement CreateFrameworkElementFromXaml(string xamlText)
    {
        return TryCreateFrameworkElementFromXaml(xamlText, out var result, out _) ?
            result :
            null;
    }

    public static bool TryCreateFrameworkElementFromXaml(string xamlText, out FrameworkElement element, out string errorMessage)
    {
        try
        {
            // The desktop adjustment runs before wrapping. A null fragment throws here and comes
            // back as false with the exception message.
            xamlText = AdjustXamlToDesktop(xamlText);
            // Wrapping supplies the namespace declarations and lets fragments with several
            // top-level elements parse. The element returned is this Grid, not the fragment's own
            // root.
            xamlText = $"<Grid {GetXamlNamespaces()}>{xamlText ?? string.Empty}</Grid>";
            element = XamlReader.Parse(xamlText) as FrameworkElement;
            if (element != null)
            {
                errorMessage = null;
                return true;
            }
            else
            {
                errorMessage = "XAML root is not of type FrameworkElement.";
            }
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
        }

        element = null;
        return false;
    }

    public static DataTemplate CreateDataTemplateFromXaml(string xamlText)
    {
        return TryCreateDataTemplateFromXaml(xamlText, out var result, out _) ?
            result :
            null;
    }

    public static bool TryCreateDataTemplateFromXaml(string xamlText, out DataTemplate template, out string errorMessage)
    {
        try
        {
            // The first parse builds the template. The Page load below then checks the same
            // fragment against the project's styles.
            template = (DataTemplate)XamlReader.Parse($"<DataTemplate {GetXamlNamespaces()}>{xamlText ?? string.Empty}</DataTemplate>");

            // Project styles are placed in Page.Resources so that style references in the fragment
            // can resolve during the check.
            string xaml = "<Page " + GetXamlNamespaces() + "><Page.Resources>" + ObdenixProject.Package.Styles.ToXaml() + "</Page.Resources>\n" + xamlText + "\n</Page>";

            // Exchange binding values
            foreach (Match item in Regex.Matches(xamlText, @"(Source)?=""({Binding (\w+)})"""))
            {
                if (item.Value.Contains("Source="))
                {
                    xaml = xaml.Replace(item.Groups[2].Value, "pack://application:,,,/Resources/Images/DefaultImage.png");
                }
                else
                {
                    xaml = xaml.Replace(item.Groups[2].Value, item.Groups[3].Value);
                }
            }

            // The loaded object is discarded, since only a thrown exception matters. That
            // exception makes the method return false with template null even though the first
            // parse succeeded.
            System.Xaml.XamlServices.Load(new MemoryStream(Encoding.ASCII.GetBytes(xaml)));
            errorMessage = null;
            return true;
        }
        catch (Exception ex)
        {
            template = null;
            errorMessage = ex.Message;
            return false;
        }
    }

    public static IList<string> GetBindingElementsFromXaml(string xamlText)
    {
        var result = new List<string>();
        try
        {
            // The pattern captures the first word after "{Binding ", so "{Binding Speed,
            // Mode=OneWay}" yields "Speed". Repeated bindings are added once per occurrence.
            var regexPatternBinding = @"{Binding\s([_a-zA-Z0-9]+)";

            foreach (Match m in Regex.Matches(xamlText??string.Empty, regexPatternBinding))
            {
                if (m.Success)
                {
                    var gc = m.Groups;
                    if (gc.Count == 2)
                    {
                        result.Add(gc[1].Value);
                    }
                }
            }
        }
        catch
        {

        }

        return result;
    }

    public static string AdjustXamlToDesktop(string xaml)
    {
        // Only this one attribute value is changed; the rest of the text passes through unchanged.
        return xaml.Replace("TextWrapping=\"WrapWholeWords\"", "TextWrapping=\"Wrap\"");
    }

    /// <summary>
    /// Every element beginning with "&lt;Image " becomes controls:ObdenixCachedImage with
    /// FileSource set to the literal "URL". The trailing space keeps "&lt;ImageBrush" from
    /// matching, and self-closing images need no end-tag change.
    /// </summary>
    public static string AdjustXamlToUwp(string xaml)
    {
        // Replace Image-controls by ObdenixCachedImages.
        xaml = xaml.Replace("<Image ", "<controls:ObdenixCachedImage FileSource=\"URL\" ");
        xaml = xaml.Replace("</Image>", "</controls:ObdenixCachedImage>");

        return xaml;
    }

    public static string GetXamlNamespaces()
    {
        // The controls prefix maps to the namespace and assembly of ObdenixXaml, which are read at
        // run time. SfChart and SfBulletGraph map to the Syncfusion chart assemblies.
        return $"xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:controls=\"clr-namespace:{typeof(ObdenixXaml).Namespace};assembly={typeof(ObdenixXaml).Assembly.FullName}\" xmlns:SfChart=\"clr-namespace:Syncfusion.UI.Xaml.Charts;assembly=Syncfusion.SfChart.WPF\" xmlns:SfBulletGraph=\"clr-namespace:Syncfusion.UI.Xaml.BulletGraph;assembly=Syncfusion.SfBulletGraph.WPF\"";
    }

    /// <summary>
    /// Only Foreground, FontFamily, FontSize, FontStyle and FontWeight setters are copied, and
    /// other setters are ignored. Each value must already have the target type, otherwise the cast
    /// throws.
    /// </summary>
    public static void UpdateStylePropertiesForControl(this Control control, Style style)
    {
        foreach (var setter in style.Setters.OfType<Setter>())
        {
            if (setter.Property.Name == "Foreground")
            {
                control.Foreground = (Brush)setter.Value;
            }
            else if (setter.Property.Name == "FontFamily")
            {
                control.FontFamily = (FontFamily)setter.Value;
            }
            else if (setter.Property.Name == "FontSize")
            {
                control.FontSize = (double)setter.Value;
            }
            else if (setter.Property.Name == "FontStyle")
            {
                control.FontStyle = (FontStyle)setter.Value;
            }
            else if (setter.Property.Name == "FontWeight")
            {
                control.FontWeight = (FontWeight)setter.Value;
            }
        }
    }

    /// <summary>
    /// A null TextBlock is ignored, but the style must not be null. The same five properties as for
    /// Control are copied.
    /// </summary>
    public static void UpdateStylePropertiesForTextBlock(this TextBlock textBlock, Style style)
    {
        if (textBlock == null)
        {
            return;
        }

        foreach (var setter in style.Setters.OfType<Setter>())
        {
            if (setter.Property.Name == "Foreground")
            {
                textBlock.Foreground = (Brush)setter.Value;
            }
            else if (setter.Property.Name == "FontSize")
            {
                textBlock.FontSize = (double)setter.Value;
            }
            else if (setter.Property.Name == "FontFamily")
            {
                textBlock.FontFamily = (FontFamily)setter.Value;
            }
            else if (setter.Property.Name == "FontStyle")
            {
                textBlock.FontStyle = (FontStyle)setter.Value;
            }
            else if (setter.Property.Name == "FontWeight")
            {
                textBlock.FontWeight = (FontWeight)setter.Value;
            }
        }
    }

    /// <summary>
    /// Creates an image by a xaml string.
    /// </summary>
    /// <param name="xaml">The xaml string.</param>
    /// <returns>The generated image.</returns>
    public static ImageSource ConvertXamlToImageSource(string xaml)
    {
        // The wrapper declares only the default WPF namespace, so the fragment cannot use prefixed
        // elements.
        var viewBox = (Viewbox)XamlReader.Parse("<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + xaml + "</Viewbox>");
        // Measuring with unlimited space gives the content's natural size, and the Viewbox is then
        // arranged at exactly that size.
        viewBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        viewBox.Arrange(new Rect(0, 0, viewBox.DesiredSize.Width, viewBox.DesiredSize.Height));
        viewBox.UpdateLayout();

        // Pixel sizes are truncated at 96 DPI, so a desired size of 31.7 x 20.2 gives a 31 x 20
        // bitmap.
        var bitmap = new RenderTargetBitmap(
            (int)viewBox.DesiredSize.Width,
            (int)viewBox.DesiredSize.Height,
            96, 96, PixelFormats.Pbgra32);

        bitmap.Render(viewBox);
        return bitmap;
    }

    public static bool IsQueryAndHasParameters(DesignerBinding designerBinding, out Dictionary<string, object> parameters)
    {
        // True only when the bound element is a QueryListElementInfo that declares parameters and
        // the binding's Extra is a non-empty Dictionary<string, object>, which is then returned as
        // parameters.
        var queryList = ObdenixProject.Package.Data.Elements[designerBinding.ElementName] as QueryListElementInfo;
        if (queryList != null)
        {
            if (queryList.Parameters?.Count > 0)
            {
                var userParameter = designerBinding.Extra as Dictionary<string, object>;
                if (userParameter != null && userParameter.Count > 0)
                {
                    parameters = userParameter;
                    return true;
                }
            }
        }

        parameters = null;
        return false;
    }

    public static void WriteBindingForQueryListWithParameters(XmlTextWriter writer, string elementName, DesignerBinding designerBinding, Dictionary<string, object> parameters)
    {
        // This writes <elementName><MultiBinding>. Its child bindings come in this order: the
        // refresh binding, then a name binding and a value binding for each parameter.
        writer.WriteStartElement(elementName);
        writer.WriteStartElement("MultiBinding");

        writer.WriteAttributeString("Converter", "{x:Static controls:GetQueryListElementItemsUsingParametersConverter.Instance}");
        writer.WriteAttributeString("ConverterParameter", designerBinding.ElementName);

        // First parameter is a binding to all parameters. This gets updated when static parameters are changed and allows buttons and other controls to refresh queries.

        writer.WriteStartElement("Binding");
            // With a default trigger, the refresh binding follows the element's property on the
            // enclosing ScreenView's DataContext; otherwise it binds to the control itself.
            if (designerBinding.IsDefaultTriggerDefined())
            {
                writer.WriteAttributeString("Path", "DataContext." + designerBinding.ElementName);
                writer.WriteAttributeString("RelativeSource", "{RelativeSource FindAncestor, AncestorType={x:Type controls:ScreenView}}");
            }
            else
            {
                writer.WriteAttributeString("RelativeSource", "{RelativeSource Self}");
            }
            writer.WriteAttributeString("Mode", "OneWay");       
        writer.WriteEndElement();

        // Add all parameters here. The first parameter is just for refreshing in the UI and should be ignored when handling those parameters.
        if (parameters != null)
        {
            foreach (var parameter in parameters)
            {
                // The parameter name is passed as a constant Source, directly followed by its
                // value binding.
                writer.WriteStartElement("Binding");
                writer.WriteAttributeString("Source", parameter.Key);
                writer.WriteEndElement();

                writer.WriteStartElement("Binding");
                if (parameter.Value is string) // Only strings get converted using ~ that broadcasts the xaml context to the binding.
                {
                    var text = parameter.Value as string;
                    // A leading "~" turns the rest into a Path relative to the data context, so
                    // "~Row.Id" gives Path="Row.Id". Other text is passed as a constant.
                    if (text.StartsWith("~"))
                    {
                        writer.WriteAttributeString("Path", text.Substring(1, text.Length - 1));
                    }
                    else
                    {
                        writer.WriteAttributeString("Source", text);
                    }
                }
                else
                {
                    // Non-string values are written through ToString, and a null value is written
                    // as an empty Source.
                    writer.WriteAttributeString("Source", parameter.Value?.ToString() ?? string.Empty);
                }
                writer.WriteEndElement();
            }
        }

        // This closes the MultiBinding and then the outer property element, in that order.
        writer.WriteEndElement();
        writer.WriteEndElement();
    }
}
