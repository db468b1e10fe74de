/*
 * Holds a theme name plus eleven color strings for a project theme. The constructor fills the
 * colors from the style that PackageThemeService returns for the theme resolved from the given
 * name. The argument selects the colors only: ThemeName keeps its field default until it is set.
 * The theme can be cloned, written to a Theme XML element with one child per value, and read back
 * from either direct child elements or an element whose text holds that XML. FromXml validates the
 * result and throws XmlException when validation reports any message.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.UI.DesignerTemplates;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.Designer.DataModels
{
    public class ThemeInfo : InfoObject
    {

        #region Fields
        /// <summary>
        /// Starts as the service's default theme, converted to text. The constructor does not
        /// change this value.
        /// </summary>
        private string _themeName = PackageThemeService.DefaultTheme.ToString();
        private string _background1;
        private string _background2;
        private string _background3;
        private string _foreground;
        private string _primary;
        private string _highlight1;
        private string _highlight2;
        private string _highlight3;
        private string _signal1;
        private string _signal2;
        private string _signal3;
        #endregion

        #region Properties
        public string ThemeName
        {
            get => _themeName;
            set => SetProperty(value, ref _themeName, nameof(ThemeName));
        }

        /// <summary>
        /// Each color carries a ProjectColor attribute with a readable label. The values are plain
        /// strings and are not parsed or checked here.
        /// </summary>
        [ProjectColor(null, "Background 1")]
        public string Background1
        {
            get => _background1;
            set => SetProperty(value, ref _background1, nameof(Background1));
        }
        
        [ProjectColor(null, "Background 2")]
        public string Background2
        {
            get => _background2;
            set => SetProperty(value, ref _background2, nameof(Background2));
        }

        [ProjectColor(null, "Background 3")]
        public string Background3
        {
            get => _background3;
            set => SetProperty(value, ref _background3, nameof(Background3));
        }

        [ProjectColor(null, "Foreground")]
        public string Foreground
        {
            get => _foreground;
            set => SetProperty(value, ref _foreground, nameof(Foreground));
        }

        [ProjectColor(null, "Primary")]
        public string Primary
        {
            get => _primary;
            set => SetProperty(value, ref _primary, nameof(Primary));
        }

        [ProjectColor(null, "Highlight 1")]
        public string Highlight1
        {
            get => _highlight1;
            set => SetProperty(value, ref _highlight1, nameof(Highlight1));
        }

        [ProjectColor(null, "Highlight 2")]
        public string Highlight2
        {
            get => _highlight2;
            set => SetProperty(value, ref _highlight2, nameof(Highlight2));
        }

        [ProjectColor(null, "Highlight 3")]
        public string Highlight3
        {
            get => _highlight3;
            set => SetProperty(value, ref _highlight3, nameof(Highlight3));
        }

        [ProjectColor(null, "Signal 1")]
        public string Signal1
        {
            get => _signal1;
            set => SetProperty(value, ref _signal1, nameof(Signal1));
        }

        [ProjectColor(null, "Signal 2")]
        public string Signal2
        {
            get => _signal2;
            set => SetProperty(value, ref _signal2, nameof(Signal2));
        }

        [ProjectColor(null, "Signal 3")]
        public string Signal3
        {
            get => _signal3;
            set => SetProperty(value, ref _signal3, nameof(Signal3));
        }
        #endregion
        
        /// <summary>
        /// The argument only chooses which theme style supplies the initial colors. It is not
        /// stored in ThemeName.
        /// </summary>
        public ThemeInfo(string themeName = null)
        {
            var theme = PackageThemeService.GetThemeFromName(themeName);
            var defaultThemeStyle = PackageThemeService.GetThemeStyle(theme);

            Background1 = defaultThemeStyle.Background1;
            Background2 = defaultThemeStyle.Background2;
            Background3 = defaultThemeStyle.Background3;
            Foreground = defaultThemeStyle.Foreground;
            Primary = defaultThemeStyle.Primary;
            Highlight1 = defaultThemeStyle.Highlight1;
            Highlight2 = defaultThemeStyle.Highlight2;
            Highlight3 = defaultThemeStyle.Highlight3;
            Signal1 = defaultThemeStyle.Signal1;
            Signal2 = defaultThemeStyle.Signal2;
            Signal3 = defaultThemeStyle.Signal3;

            // Called after all eleven colors are assigned, so the colors loaded from the theme
            // style form the starting state.
            SetUnchanged();
        }

        /// <summary>
        /// The parameterless constructor first loads the colors of the theme resolved for a null
        /// name. The initializer then overwrites all twelve values, the name and eleven colors,
        /// with this instance's values.
        /// </summary>
        protected override object CloneOverride()
        {
            return new ThemeInfo
            {
                ThemeName = ThemeName,
                Background1 = Background1,
                Background2 = Background2,
                Background3 = Background3,
                Foreground = Foreground,
                Primary = Primary,
                Highlight1 = Highlight1,
                Highlight2 = Highlight2,
                Highlight3 = Highlight3,
                Signal1 = Signal1,
                Signal2 = Signal2,
                Signal3 = Signal3
            };
        }

        /// <summary>
        /// Fills a fresh collection through the inherited Validate overload and returns true only
        /// when it stays empty. A message of any kind makes the theme invalid.
        /// </summary>
        public bool Validate()
        {
            var messages = new ValidationResultCollection();
            Validate(messages);
            return messages.Count == 0;
        }
        
        /// <summary>
        /// Writes into an in-memory string with indentation. No XML declaration is produced,
        /// because WriteStartDocument is never called.
        /// </summary>
        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(writer))
                {
                    xmlWriter.Formatting = Formatting.Indented;
                    ToXml(xmlWriter);
                    return writer.ToString();
                }
            }
        }

        /// <summary>
        /// Writes one Theme element with its children in a fixed order: the name first, then the
        /// backgrounds, foreground, primary, highlights and signals. FromXml does not depend on
        /// this order.
        /// </summary>
        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Theme");
            writer.WriteElementString("ThemeName", ThemeName);
            writer.WriteElementString("Background1", Background1);
            writer.WriteElementString("Background2", Background2);
            writer.WriteElementString("Background3", Background3);
            writer.WriteElementString("Foreground", Foreground);
            writer.WriteElementString("Primary", Primary);
            writer.WriteElementString("Highlight1", Highlight1);
            writer.WriteElementString("Highlight2", Highlight2);
            writer.WriteElementString("Highlight3", Highlight3);
            writer.WriteElementString("Signal1", Signal1);
            writer.WriteElementString("Signal2", Signal2);
            writer.WriteElementString("Signal3", Signal3);
            writer.WriteEndElement();
        }

        public static ThemeInfo FromXml(XElement element)
        {
            // The element is checked against the name Theme before any child is read.
            element.ThrowIfNameAndTypeIsNotValid("Theme");

            // Starting from a default-constructed theme means any color element missing from the
            // XML keeps that theme's default value.
            var theme = new ThemeInfo();

            // With child elements present they are read directly. Otherwise the element's text is
            // parsed as XML and the children of the parsed root are used, which allows the whole
            // theme to be stored as escaped text. An empty or non-XML text makes XElement.Parse
            // throw an XmlException.
            foreach (XElement item in element.Elements().Any()
                    ? element.Elements()
                    : XElement.Parse(element.Value).Elements())
            {
                // ThemeName is tested in its own if statement, and the color chain begins below
                // it. Element names not listed here are ignored, and when a name repeats, the last
                // occurrence wins.
                if (item.Name.LocalName.Equals("ThemeName", StringComparison.InvariantCulture))
                {
                    theme.ThemeName = item.Value;
                }

                if (item.Name.LocalName.Equals("Background1", StringComparison.InvariantCulture))
                {
                    // Value is already a string, so Convert.ToString returns it unchanged. An
                    // empty element gives an empty string, not null.
                    theme.Background1 = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Background2", StringComparison.InvariantCulture))
                {
                    theme.Background2 = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Background3", StringComparison.InvariantCulture))
                {
                    theme.Background3 = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Foreground", StringComparison.InvariantCulture))
                {
                    theme.Foreground = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Primary", StringComparison.InvariantCulture))
                {
                    theme.Primary = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Highlight1", StringComparison.InvariantCulture))
                {
                    theme.Highlight1 = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Highlight2", StringComparison.InvariantCulture))
                {
                    theme.Highlight2 = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Highlight3", StringComparison.InvariantCulture))
                {
                    theme.Highlight3 = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Signal1", StringComparison.InvariantCulture))
                {
                    theme.Signal1 = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Signal2", StringComparison.InvariantCulture))
                {
                    theme.Signal2 = Convert.ToString(item.Value);
                }
                else if (item.Name.LocalName.Equals("Signal3", StringComparison.InvariantCulture))
                {
                    theme.Signal3 = Convert.ToString(item.Value);
                }
            }

            // Validation runs only after every element has been applied, so one failing value
            // rejects the whole theme with a single XmlException.
            if (!theme.Validate()) throw new XmlException("The Theme is not defined correctly.");
            
            return theme;
        }

    }
}
