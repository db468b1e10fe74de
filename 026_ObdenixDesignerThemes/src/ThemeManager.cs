using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Obdenix.Designer.Themes;

public static class ThemeManager
{
    /// <summary>
    /// Den angegebenen ResourceDictionary holen.
    /// </summary>
    /// <param name="theme">Name vom gesuchten ResourceDictionary.</param>
    /// <returns>ResourceDictionary oder NULL im Fehlerfall.</returns>
    public static ResourceDictionary GetThemeResourceDictionary(string theme)
    {
        if (!string.IsNullOrEmpty(theme))
        {
            // For "Dark" this resolves to "/Obdenix.Designer.Themes;component/Dark/Theme.xaml".
            // The theme name must match a folder name in this assembly.
            var resourceDictionaryPath = $"/Obdenix.Designer.Themes;component/{theme}/Theme.xaml";

            try
            {
                // A Theme.xaml whose root is not a ResourceDictionary yields null through "as"
                // rather than an exception. Callers treat that the same as a failed load.
                var resourceDictionary = Application.LoadComponent(new Uri(resourceDictionaryPath, UriKind.Relative)) as ResourceDictionary;
                return resourceDictionary;
            }
            catch (Exception ex) when (ex is IOException || ex is XamlParseException)
            {
                Trace.TraceError($"{nameof(ThemeManager)}: '{resourceDictionaryPath}' could not be loaded: {ex.Message}");
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Liste der verfügbaren Themes.
    /// </summary>
    /// <returns>Array von Themenamen.</returns>
    public static string[] GetThemes()
    {
        return ["Light", "Dark", "Unicorn"];
    }

    /// <summary>
    /// ResourceDictionary für ein gesamtes Fenster / Application setzen.
    /// </summary>
    /// <param name="app">Anwendung.</param>
    /// <param name="theme">Bezeichnung des Themes.</param>
    public static void ApplyTheme(this Application app, string theme)
    {
        var resourceDictionary = GetThemeResourceDictionary(theme);

        if (resourceDictionary is null)
        {
            Trace.TraceError("ThemeManager: theme '" + theme + "' could not be loaded, falling back to Dark.");
            // If "Dark" itself was requested and failed, it is loaded a second time before giving
            // up.
            resourceDictionary = GetThemeResourceDictionary("Dark");
        }

        if (resourceDictionary is null)
        {
            Trace.TraceError("ThemeManager: neither '" + theme + "' nor the Dark fallback could be loaded, keeping the current theme.");
            return;
        }

        // Only the nested merged dictionaries of the first application-level merged dictionary are
        // replaced, so resources placed elsewhere in the application survive a theme switch. An
        // application without at least one merged dictionary throws here.
        app.Resources.MergedDictionaries[0].MergedDictionaries.Clear();
        app.Resources.MergedDictionaries[0].MergedDictionaries.Add(resourceDictionary);
    }


    /// <summary>
    /// ResourceDictionary für ein Control setzen.
    /// </summary>
    /// <param name="control">Control.</param>
    /// <param name="theme">Bezeichnung des Themes.</param>
    public static void ApplyTheme(this ContentControl control, string theme)
    {
        var resourceDictionary = GetThemeResourceDictionary(theme);

        if (resourceDictionary is null)
        {
            Trace.TraceError("ThemeManager: theme '" + theme + "' could not be loaded, falling back to Dark.");
            resourceDictionary = GetThemeResourceDictionary("Dark");
        }

        if (resourceDictionary is null)
        {
            Trace.TraceError("ThemeManager: neither '" + theme + "' nor the Dark fallback could be loaded, keeping the current theme.");
            return;
        }

        // Clearing first keeps at most one theme dictionary on the control, so an earlier theme's
        // keys cannot win over the new ones.
        control.Resources.MergedDictionaries.Clear();
        control.Resources.MergedDictionaries.Add(resourceDictionary);
    }

    /// <summary>
    /// DependencyProperty
    /// </summary>
    public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(ThemeManager), new FrameworkPropertyMetadata(string.Empty, OnThemeChanged));

    /// <summary>
    /// Ressourcenname der Theme Liste abrufen.
    /// </summary>
    /// <param name="d">Geforderte DependencyObject.</param>
    /// <returns>Zeichenkette.</returns>
    public static string GetTheme(DependencyObject d)
    {
        return (string)d.GetValue(ThemeProperty);
    }


    /// <summary>
    /// Ressourcenname der Theme Liste setzen.
    /// </summary>
    /// <param name="d">Geforderte DependencyObject.</param>
    /// <param name="value">Neue Zeichenkette.</param>
    public static void SetTheme(DependencyObject d, string value)
    {
        d.SetValue(ThemeProperty, value);
    }

    /// <summary>
    /// Das Theme hat sich geändert.
    /// </summary>
    /// <param name="d">Absender der Meldung.</param>
    /// <param name="e">Auslösende Eigenschaft.</param>
    private static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Null, a non-string or an empty string leaves the current theme in place. This includes
        // the default value of string.Empty.
        if (e.NewValue is not string theme || string.IsNullOrEmpty(theme))
        {
            Trace.TraceWarning($"{nameof(ThemeManager)}: no theme selected ('{e.NewValue}'), keeping the current theme.");
            return;
        }

        // Any ContentControl, not just the one carrying the property, switches the whole
        // application's theme. The control's own resources are left untouched, and the value set
        // on other element types is ignored.
        if (d is ContentControl)
        {
            Application.Current.ApplyTheme(theme);
        }
    }
}
