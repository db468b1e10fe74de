/*
 * Edits an icon stored as XAML markup, optionally followed by ";name". FormatXaml parses the
 * markup into a temporary IconViewInfo with color placeholders, and SelectIconDialog edits that
 * object. A confirmed result is written back either as bare markup or as markup plus the icon
 * name. On load, if there is no bound object and no value, a default template with a name suffix
 * is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls;

public partial class IconXamlButtonPropertyEditor : StringPropertyEditor
{
    public IconXamlButtonPropertyEditor()
    {
        InitializeComponent();
    }

    private void OnOpenIconDialogButtonClick(object sender, RoutedEventArgs e)
    {
        var valueIcon = new IconViewInfo();

        if (Value.IsNotNullOrEmpty())
        {
            FormatXaml(valueIcon);
        }

        // Snapshot of the markup before the dialog opens, compared afterwards to tell whether a
        // different icon was chosen.
        var tempIconPath = valueIcon.MainIcon;

        var dlg = new SelectIconDialog(valueIcon) { Owner = MainWindow.Current };
        if (dlg.ShowDialog() != true)
        {
            return;
        }

        // Unchanged markup is stored bare, so an existing ";name" suffix is dropped. Changed
        // markup is stored as "markup;name", for example "<Viewbox ...>...</Viewbox>;home".
        if (string.Equals(tempIconPath, valueIcon.MainIcon, StringComparison.Ordinal))
        {
            Value = valueIcon.MainIcon;
        }
        else
        {
            Value = $"{valueIcon.MainIcon};{valueIcon.IconName}";
        }
    }

    private void StringPropertyEditor_Loaded(object sender, RoutedEventArgs e)
    {
        // The default ends with ";information", the same markup;name form written after a changed
        // selection.
        if (BoundedObject is null && Value.IsNullOrEmpty())
        {
            Value = """<Canvas Width ="10240" Height="10240"><Path Data="M5120 1920c530,0 960,430 960,960 0,530 -430,960 -960,960 -530,0 -960,-430 -960,-960 0,-530 430,-960 960,-960zm-640 3520c0,-176 -144,-320 -320,-320l0 -640 1280 0c176,0 320,144 320,320l0 2560c0,176 144,320 320,320l320 0 0 640 -640 0 -1280 0 -640 0 0 -640 320 0c176,0 320,-144 320,-320l0 -1920z" Fill="{0}" /><Path Data="M5120 640c2474,0 4480,2006 4480,4480 0,2474 -2006,4480 -4480,4480 -2474,0 -4480,-2006 -4480,-4480 0,-2474 2006,-4480 4480,-4480zm0 640c-2121,0 -3840,1719 -3840,3840 0,2121 1719,3840 3840,3840 2121,0 3840,-1719 3840,-3840 0,-2121 -1719,-3840 -3840,-3840z" Fill="{1}" /></Canvas>;information""";
        }
    }

    private void FormatXaml(IconViewInfo icon)
    {
        // Keeps everything up to and including the last '>', then strips the default namespace so
        // the unprefixed XPath can match.
        string xaml = Value.Substring(0, Value.LastIndexOf('>') + 1).Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", "");
        var doc = new XmlDocument();
        doc.LoadXml(xaml);

        // Requires a Viewbox root and Fill on every Path; a ";name" suffix in Value is dropped
        // before parsing.
        XmlNodeList nodes = doc.SelectNodes("/Viewbox/Canvas//Path");
        var colorList = new List<string>();

        foreach (XmlNode node in nodes)
        {
            colorList.Add(node.Attributes.GetNamedItem("Fill").Value);
        }

        List<string> distinctColorList = new HashSet<string>(colorList).ToList();

        // Two colors: each Path fill becomes {0} or {1} according to its color's HashSet index,
        // and the colors move to PrimaryColor and SecondaryColor.
        if (distinctColorList.Count == 2)
        {
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes.GetNamedItem("Fill").Value == distinctColorList[0])
                {
                    node.Attributes.GetNamedItem("Fill").Value = "{0}";
                }
                else if (node.Attributes.GetNamedItem("Fill").Value == distinctColorList[1])
                {
                    node.Attributes.GetNamedItem("Fill").Value = "{1}";
                }
            }
            icon.PrimaryColor = distinctColorList[0];
            icon.SecondaryColor = distinctColorList[1];
        }
        else if (distinctColorList.Count == 1)
        {
            // One color: all fills become {0} and only PrimaryColor is set.
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes.GetNamedItem("Fill").Value == distinctColorList[0])
                {
                    node.Attributes.GetNamedItem("Fill").Value = "{0}";
                }
                icon.PrimaryColor = distinctColorList[0];
            }
        }
        else
        {
            // No Path, or three or more colors: fills keep their literal values and the theme's
            // icon colors are used.
            icon.PrimaryColor = UI.DesignerTemplates.PackageThemeService.Icon.Color1;
            icon.SecondaryColor = UI.DesignerTemplates.PackageThemeService.Icon.Color2;
        }

        // Adds the namespace back. This only matches a plain <Viewbox> start tag without other
        // attributes.
        string xamlString = doc.InnerXml.ToString().Replace("<Viewbox>", "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">");


        icon.MainIcon = xamlString;
    }
}
