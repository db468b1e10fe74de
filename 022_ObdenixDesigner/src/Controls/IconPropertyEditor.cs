/*
 * Lets the user pick an icon through SelectIconDialog. If the bound object is an IconViewInfo, the
 * dialog edits it in place. Otherwise the XAML in Value is parsed, and its Path fills are turned
 * into {0}/{1} placeholders while the original colors move to PrimaryColor and SecondaryColor. The
 * result is then edited in a temporary IconViewInfo. On load, if there is no bound object and no
 * value, a default two-color template is assigned.
 */
using Obdenix;
using Obdenix.Designer;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;

namespace Obdenix.Designer.Controls;

public partial class IconPropertyEditor : StringPropertyEditor
{
    public IconPropertyEditor()
    {
        InitializeComponent();
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        if (BoundedObject is IconViewInfo icon)
        {
            var dlg = new SelectIconDialog(icon) { Owner = MainWindow.Current };
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                icon.RaisePropertyChanged("MainIcon");
            }
        }
        else
        {
            var valueIcon = new IconViewInfo();
            if (Value.IsNotNullOrEmpty())
            {
                // The default XAML namespace is stripped so the unprefixed XPath below can match
                // elements. Without this, XmlDocument would put them in that namespace and nothing
                // would match. The namespace is added back after editing.
                string xaml = Value.Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", "");
                var doc = new XmlDocument();
                doc.LoadXml(xaml);

                // Matches Path elements at any depth under a Canvas that is a direct child of a
                // Viewbox root. Any other root yields no nodes and so falls to the theme-color
                // branch.
                XmlNodeList nodes = doc.SelectNodes("/Viewbox/Canvas//Path");
                var colorList = new List<string>();

                foreach (XmlNode node in nodes)
                {
                    // Paths without Fill are skipped and keep their markup as is.
                    var fill = node.Attributes.GetNamedItem("Fill");
                    if (fill != null) colorList.Add(fill.Value);
                }

                // Duplicate colors are removed. Which color gets index 0 and which gets index 1
                // follows the HashSet's enumeration order.
                List<string> distinctColorList = new HashSet<string>(colorList).ToList();

                // Exactly two colors: each filled Path gets {0} or {1} according to its color's
                // index, and the two colors become PrimaryColor and SecondaryColor. Example: fills
                // A, B, A become {0}, {1}, {0} when A is listed first.
                if (distinctColorList.Count == 2)
                {
                    foreach (XmlNode node in nodes)
                    {
                        if (node.Attributes.GetNamedItem("Fill")?.Value == distinctColorList[0])
                        {
                            node.Attributes.GetNamedItem("Fill").Value = "{0}";
                        }
                        else if (node.Attributes.GetNamedItem("Fill")?.Value == distinctColorList[1])
                        {
                            node.Attributes.GetNamedItem("Fill").Value = "{1}";
                        }
                    }
                    valueIcon.PrimaryColor = distinctColorList[0];
                    valueIcon.SecondaryColor = distinctColorList[1];
                }
                else if (distinctColorList.Count == 1)
                {
                    // One color: every filled Path gets {0} and SecondaryColor keeps the
                    // IconViewInfo default. The null-conditional lets Paths without Fill pass.
                    foreach (XmlNode node in nodes)
                    {
                        if (node.Attributes.GetNamedItem("Fill")?.Value == distinctColorList[0])
                        {
                            node.Attributes.GetNamedItem("Fill").Value = "{0}";
                        }
                        valueIcon.PrimaryColor = distinctColorList[0];
                    }
                }
                else
                {
                    // No filled Path, or three or more colors: the markup keeps its literal fills
                    // and the theme's icon colors are assigned.
                    valueIcon.PrimaryColor = PackageThemeService.Icon.Color1;
                    valueIcon.SecondaryColor = PackageThemeService.Icon.Color2;
                }

                // Restores the namespace on the root. The Replace only matches a Viewbox start tag
                // that has no other attributes.
                string xamlString = doc.InnerXml.ToString().Replace("<Viewbox>", "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">");

                valueIcon.MainIcon = xamlString;
            }

            // MainIcon is written back only when the dialog is confirmed.
            var dlg = new SelectIconDialog(valueIcon) { Owner = MainWindow.Current };
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                Value = valueIcon.MainIcon;
            }
        }
    }

    private void StringPropertyEditor_Loaded(object sender, RoutedEventArgs e) {
        // A standalone editor with no value gets a default Canvas template whose fills are already
        // the {0} and {1} placeholders.
        if (BoundedObject is null && Value.IsNullOrEmpty()) {
            Value = """<Canvas Width ="10240" Height="10240"><Path Data="M5120 1920c530,0 960,430 960,960 0,530 -430,960 -960,960 -530,0 -960,-430 -960,-960 0,-530 430,-960 960,-960zm-640 3520c0,-176 -144,-320 -320,-320l0 -640 1280 0c176,0 320,144 320,320l0 2560c0,176 144,320 320,320l320 0 0 640 -640 0 -1280 0 -640 0 0 -640 320 0c176,0 320,-144 320,-320l0 -1920z" Fill="{0}" /><Path Data="M5120 640c2474,0 4480,2006 4480,4480 0,2474 -2006,4480 -4480,4480 -2474,0 -4480,-2006 -4480,-4480 0,-2474 2006,-4480 4480,-4480zm0 640c-2121,0 -3840,1719 -3840,3840 0,2121 1719,3840 3840,3840 2121,0 3840,-1719 3840,-3840 0,-2121 -1719,-3840 -3840,-3840z" Fill="{1}" /></Canvas>""";
        }
    }
}
