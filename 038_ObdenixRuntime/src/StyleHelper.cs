/*
 * Turns named screen styles into WPF Style objects for a given control type and caches them by
 * target type and font name. Callers start from a control, a ScreenView, a StyleCollection with an
 * ID, or a raw XAML element; the first three end in the collection overload, which finds the named
 * entry and either copies its stored TextBlock style or re-parses its XAML through the XElement
 * overload to retarget it. Every built style passes through UpdateStyleCustomFonts, which swaps a
 * local custom font name for a resolved FontFamily. The Try overloads read the static cache before
 * building, and the TryUpdate overloads hand the result to a callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

using Obdenix.Controls;
using Obdenix.Runtime.Controls;

using ObdenixControls = Obdenix.Controls;

namespace Obdenix.Runtime
{
    internal static class StyleHelper
    {
        /// <summary>
        /// Target type for every overload that takes none; only this type reuses the stored Style
        /// object, and all others are rebuilt from XAML.
        /// </summary>
        public static readonly Type DefaultTargetType = typeof(TextBlock);
        #region Feld/Friends

        /// <summary>
        /// Simple assembly name, the part of FullName before the first comma, used in the
        /// clr-namespace mapping for the controls prefix.
        /// </summary>
        private static readonly string _controlsAssemblyName = typeof(ObdenixXaml).Assembly.FullName.Split(',')[0].Trim();
        /// <summary>
        /// Same for the assembly holding PBButton, used in the mapping for the pbc prefix.
        /// </summary>
        private static readonly string _pbcAssemblyName = typeof(PBButton).Assembly.FullName.Split(',')[0].Trim();

        /// <summary>
        /// Built styles keyed first by target type, then by font name; the ObdenixID and the source
        /// collection are not part of the key, so a hit returns whatever was last stored for that
        /// pair.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, Style>> _styleCacheMap = new Dictionary<Type, Dictionary<string, Style>>();

        #endregion

        #region Öffentliche Methoden

        /// <summary>
        /// Both DependencyObject overloads use the ScreenView that GetParent finds above the
        /// control; a null control passes a null view and the result is null.
        /// </summary>
        public static Style CreateStyle(DependencyObject control, string fontName) => CreateStyle(control?.GetParent<ScreenView>(), fontName, DefaultTargetType);
        public static Style CreateStyle(DependencyObject control, string fontName, Type targetType) => CreateStyle(control?.GetParent<ScreenView>(), fontName, targetType);

        /// <summary>
        /// Reads the view's style collection and its context's ObdenixID; a null view or context
        /// passes nulls, which yields null.
        /// </summary>
        public static Style? CreateStyle(ScreenView screenView, string fontName) => CreateStyle(screenView?.Styles, screenView?.Context?.ObdenixID, fontName, DefaultTargetType);
        public static Style? CreateStyle(ScreenView screenView, string fontName, Type targetType) => CreateStyle(screenView?.Styles, screenView?.Context?.ObdenixID, fontName, targetType);

        public static Style? CreateStyle(StyleCollection? styles, string? obdenixID, string fontName) => CreateStyle(styles, obdenixID, fontName, DefaultTargetType);
        /// <summary>
        /// Returns null unless the collection is non-empty, the ID and font name are non-blank, and
        /// an entry of that name with non-blank XAML exists; when several entries share the name,
        /// the first wins. A non-null result is written to the cache, replacing any entry for the
        /// same type and name, but the cache is never read here.
        /// </summary>
        public static Style? CreateStyle(StyleCollection? styles, string? obdenixID, string fontName, Type targetType)
        {
            if (styles != null && styles.Count > 0 && obdenixID.IsNotNullOrWhiteSpace() && fontName.IsNotNullOrWhiteSpace())
            {
                var screenStyle = styles.FirstOrDefault(f => f.Name == fontName);
                if (screenStyle != null && screenStyle.Xaml.IsNotNullOrWhiteSpace())
                {
                    Style? style = null;
                    // For TextBlock the stored Style object is reused, copied first if unsealed. Any
                    // other target type needs the XAML re-parsed so that TargetType and BasedOn can
                    // be rewritten.
                    if (targetType == DefaultTargetType)
                    {
                        // Vorhandener Style wird direkt genutzt.
                        style = UpdateStyleCustomFonts(screenStyle.Style is { IsSealed: false } storedStyle ? CloneStyleViaXaml(storedStyle) ?? CloneStyleManually(storedStyle) : screenStyle.Style);
                    }
                    else if (screenStyle.Xaml.IsNotNullOrWhiteSpace())
                    {
                        // Eine andere Vorlage wird vewendet - der Style wird ersetzt durch BasedOn=...
                        var xamlRoot = XElement.Parse(new XamlTextPreprocessor(obdenixID, XamlTextPreprocessorConfiguration.Default).Execute(screenStyle.Xaml));
                        // The preprocessed XAML root needs a TargetType attribute, because the
                        // XElement overload rewrites it for any type other than TextBlock.
                        style = CreateStyle(xamlRoot, targetType);
                    }

                    // A null stored Style or a parse that gives no Style returns null and leaves
                    // the cache untouched.
                    if (style != null)
                    {
                        AddStyleToCache(targetType, fontName, style);
                    }
                    return style;
                }
            }

            return null;
        }

        public static Style? CreateStyle(XElement element) => CreateStyle(element, DefaultTargetType);
        /// <summary>
        /// Declares the xmlns prefix matching the target type's namespace, rewrites the root for
        /// non-TextBlock targets, then parses the result with XamlReader and runs the font update.
        /// The passed element is changed in place. For example a type Foo in
        /// Obdenix.Runtime.Controls becomes "controls:Foo" with BasedOn set to "{StaticResource
        /// {x:Type controls:Foo}}", so the style extends the resource keyed by that type.
        /// </summary>
        public static Style? CreateStyle(XElement element, Type targetType)
        {
            if (element != null && targetType != null)
            {
                // Types outside the three mapped namespaces keep their bare name and get no prefix
                // declared.
                var targetTypeString = targetType.Name;
                // Only the exact namespace "Obdenix.Controls" maps to the pbc prefix. Any other
                // namespace starting with "Obdenix" is mapped to Obdenix.Runtime.Controls.
                if (targetType.Namespace == "Obdenix.Controls")
                {
                    element.Add(new XAttribute(XNamespace.Xmlns + "pbc", "clr-namespace:Obdenix.Controls;assembly={0}".ReplaceWith(_pbcAssemblyName)));
                    targetTypeString = "pbc:" + targetType.Name;
                }
                else if (targetType.Namespace.StartsWith("Obdenix"))
                {
                    element.Add(new XAttribute(XNamespace.Xmlns + "controls", "clr-namespace:Obdenix.Runtime.Controls;assembly={0}".ReplaceWith(_controlsAssemblyName)));
                    targetTypeString = "controls:" + targetType.Name;
                }
                else if (targetType.Namespace.StartsWith("Syncfusion"))
                {
                    element.Add(new XAttribute(XNamespace.Xmlns + "syncfusion", "http://schemas.syncfusion.com/wpf"));
                    targetTypeString = "syncfusion:" + targetType.Name;
                }

                if (targetType != DefaultTargetType)
                {
                    // First throws when the root has no TargetType attribute, and nothing here
                    // catches it.
                    element.Attributes().First(a => a.Name == "TargetType").Value = targetTypeString;
                    element.Add(new XAttribute("BasedOn", "{StaticResource {x:Type " + targetTypeString + "}}"));

                    // Ausnahme: TextDecorations werden abweichend von Setzern konstruiert:
                    // <Setter.Value><TextDecorationCollection> .. </TextDecorationCollection></Setter.Value>
                    element.Elements().Where(e => e.Attribute("Property")?.Value == "TextDecorations").Remove();
                }
                // XamlReader.Parse throws on XAML it cannot load; a root that loads as something
                // other than a Style becomes null through the as cast.
                return UpdateStyleCustomFonts(XamlReader.Parse(element.ToString()) as Style);
            }

            return null;
        }

        /// <summary>
        /// Replaces a FontFamily setter that names a local custom font with the family
        /// GetFontFamilyOrFallback returns for that font, style and weight, then sets any FontStyle
        /// and FontWeight setters to Normal. Null in gives null out, and a style whose family is
        /// not a local item comes back unchanged apart from any cloning.
        /// </summary>
        private static Style? UpdateStyleCustomFonts(Style? style)
        {
            if (style is null)
            {
                return null;
            }

            // A sealed Style throws when modified, so a copy is edited instead; the caller gets
            // the copy and the sealed original is not written to.
            if (style.IsSealed)
            {
                var clonedStyle = CloneStyleViaXaml(style) ?? CloneStyleManually(style);
                style = clonedStyle;
            }
            
            // Setters are matched by property name only, and the first match wins; setters inside
            // triggers are not examined.
            var fontFamilySetter = style.Setters.OfType<Setter>().FirstOrDefault(s => s.Property.Name == "FontFamily");
            var fontWeightSetter = style.Setters.OfType<Setter>().FirstOrDefault(x => x.Property.Name == "FontWeight");
            var fontStyleSetter = style.Setters.OfType<Setter>().FirstOrDefault(x => x.Property.Name == "FontStyle");

            if (fontFamilySetter != null)
            {
                if (fontFamilySetter.Value is FontFamily fontFamilyValue)
                {
                    // Keeps the text after the last '#': a source of "./Fonts/#Sample Font" gives
                    // "Sample Font", and a source without '#' is used whole.
                    var finalFontFamilyValueWithoutPath = fontFamilyValue.Source.Split('#').Last();
                    if (ObdenixCustomInternalFonts.IsFontALocalItem(finalFontFamilyValueWithoutPath))
                    {
                        string localFontName = finalFontFamilyValueWithoutPath;
                        // ToString of the setter values gives names such as "Italic" or "Bold"; a
                        // missing setter or null value counts as "Normal".
                        var fontStyle = fontStyleSetter?.Value?.ToString() ?? "Normal";
                        var fontWeight = fontWeightSetter?.Value?.ToString() ?? "Normal";
                        var resolvedFontFamily = ObdenixCustomInternalFonts.GetFontFamilyOrFallback(localFontName, fontStyle, fontWeight);
                        fontFamilySetter.Value = resolvedFontFamily;
                        if (fontStyleSetter != null) fontStyleSetter.Value = FontStyles.Normal;
                        if (fontWeightSetter != null) fontWeightSetter.Value = FontWeights.Normal;
                    }
                }
            }

            return style;
        }

        /// <summary>
        /// Copies by serializing with XamlWriter and parsing back, which yields a new unsealed
        /// object graph; any exception returns null so callers fall back to CloneStyleManually.
        /// </summary>
        private static Style? CloneStyleViaXaml(Style style)
        {
            try
            {
                var xmlStyle = XamlWriter.Save(style);
                return (Style?)XamlReader.Parse(xmlStyle);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// New Style with the same TargetType and BasedOn; each Setter becomes a new Setter with
        /// the same property and value object, while other setter kinds and every trigger are added
        /// as the same instances.
        /// </summary>
        private static Style CloneStyleManually(Style style)
        {
            var clonedStyle = new Style(style.TargetType, style.BasedOn);
            foreach (var setterBase in style.Setters)
            {
                if (setterBase is Setter setter)
                {
                    clonedStyle.Setters.Add(new Setter(setter.Property, setter.Value));
                }
                else
                {
                    clonedStyle.Setters.Add(setterBase);
                }
            }
            foreach (var triggerBase in style.Triggers)
            {
                clonedStyle.Triggers.Add(triggerBase);
            }
            return clonedStyle;
        }


        public static bool TryCreateStyle(DependencyObject control, string fontName, out Style? style) => TryCreateStyle(control, fontName, DefaultTargetType, out style);
        /// <summary>
        /// Checks the cache for this type and font name first; on a miss it builds through
        /// CreateStyle, which stores any non-null result. A hit returns without consulting the
        /// control, so its ScreenView plays no part in cached results.
        /// </summary>
        public static bool TryCreateStyle(DependencyObject control, string fontName, Type targetType, out Style? style)
        {
            if (TryGetStyleFromCache(targetType, fontName, out style))
            {
                return true;
            }

            style = CreateStyle(control?.GetParent<ScreenView>(), fontName, targetType);
            return style != null;
        }

        public static bool TryCreateStyle(ScreenView screenView, string fontName, out Style? style) => TryCreateStyle(screenView, fontName, DefaultTargetType, out style);
        public static bool TryCreateStyle(ScreenView? screenView, string fontName, Type targetType, out Style? style)
        {
            if (TryGetStyleFromCache(targetType, fontName, out style))
            {
                return true;
            }

            style = CreateStyle(screenView?.Styles, screenView?.Context?.ObdenixID, fontName, targetType);
            return style != null;
        }

        public static bool TryCreateStyle(StyleCollection? styles, string? obdenixID, string fontName, out Style? style) => TryCreateStyle(styles, obdenixID, fontName, DefaultTargetType, out style);
        public static bool TryCreateStyle(StyleCollection? styles, string? obdenixID, string fontName, Type targetType, out Style? style)
        {
            if (TryGetStyleFromCache(targetType, fontName, out style))
            {
                return true;
            }

            style = CreateStyle(styles, obdenixID, fontName, targetType);
            return style != null;
        }

        public static bool TryCreateStyle(XElement xamlElement, out Style? style) => TryCreateStyle(xamlElement, DefaultTargetType, out style);
        /// <summary>
        /// The XElement overloads never read or write the cache; each call parses anew and changes
        /// the element in place.
        /// </summary>
        public static bool TryCreateStyle(XElement xamlElement, Type targetType, out Style? style)
        {
            style = CreateStyle(xamlElement, targetType);
            return style != null;
        }

        public static bool TryUpdateStyle(DependencyObject control, string fontName, Action<Style>? action) => TryUpdateStyle(control, fontName, DefaultTargetType, action);
        /// <summary>
        /// On success the callback receives the instance also held in the cache, so its changes
        /// appear in later cache hits; a null action still returns true.
        /// </summary>
        public static bool TryUpdateStyle(DependencyObject control, string fontName, Type targetType, Action<Style>? action)
        {
            if (TryCreateStyle(control, fontName, targetType, out Style? style))
            {
                action?.Invoke(style!);
                return true;
            }

            return false;
        }

        public static bool TryUpdateStyle(ScreenView screenView, string fontName, Action<Style>? action) => TryUpdateStyle(screenView, fontName, DefaultTargetType, action);
        public static bool TryUpdateStyle(ScreenView screenView, string fontName, Type targetType, Action<Style>? action)
        {
            if (TryCreateStyle(screenView, fontName, targetType, out Style? style))
            {
                action?.Invoke(style!);
                return true;
            }

            return false;
        }

        public static bool TryUpdateStyle(StyleCollection? styles, string? obdenixID, string fontName, Action<Style>? action) => TryUpdateStyle(styles, obdenixID, fontName, DefaultTargetType, action);
        public static bool TryUpdateStyle(StyleCollection? styles, string? obdenixID, string fontName, Type targetType, Action<Style>? action)
        {
            if (TryCreateStyle(styles, obdenixID, fontName, targetType, out Style? style))
            {
                action?.Invoke(style!);
                return true;
            }

            return false;
        }

        public static bool TryUpdateStyle(XElement xamlElement, Action<Style>? action) => TryUpdateStyle(xamlElement, DefaultTargetType, action);
        public static bool TryUpdateStyle(XElement xamlElement, Type targetType, Action<Style>? action)
        {
            if (TryCreateStyle(xamlElement, targetType, out Style? style))
            {
                action?.Invoke(style!);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops every cached style, so later Try calls rebuild from their sources.
        /// </summary>
        public static void ClearCache()
        {
            _styleCacheMap.Clear();
        }

        /// <summary>
        /// Ignores a null type, a blank name or a null style; an existing entry for the same type
        /// and name is overwritten.
        /// </summary>
        public static void AddStyleToCache(Type targetType, string fontName, Style style)
        {
            if (targetType != null &&
                fontName.IsNotNullOrWhiteSpace() &&
                style != null)
            {
                if (_styleCacheMap.TryGetValue(targetType, out var styles) == false)
                {
                    styles = new Dictionary<string, Style>();
                    _styleCacheMap.Add(targetType, styles);
                }

                styles[fontName] = style;
            }
        }

        /// <summary>
        /// Sets style to null and returns false when the type is null, the name is blank or nothing
        /// is stored for the pair.
        /// </summary>
        public static bool TryGetStyleFromCache(Type targetType, string fontName, out Style? style)
        {
            if (targetType != null &&
                fontName.IsNotNullOrWhiteSpace() &&
                _styleCacheMap.TryGetValue(targetType, out var styles) == true)
            {
                return styles.TryGetValue(fontName, out style);
            }

            style = null;
            return false;
        }

        #endregion
    }
}
