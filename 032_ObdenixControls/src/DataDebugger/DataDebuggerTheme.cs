/*
 * Attached properties that merge theme resource dictionaries into a FrameworkElement's resources.
 * UseLight merges a fixed light-theme dictionary when it becomes true, and Overrides swaps one
 * caller-supplied dictionary in and out of the merged list; both ignore elements that are not
 * FrameworkElements.
 */
using System;
using System.Windows;

namespace Obdenix.Controls.DataDebugger;

public static class DataDebuggerTheme
{
    /// <summary>
    /// Also used by ContainsLightTheme to recognise a dictionary already merged from this source.
    /// </summary>
    private static readonly Uri LightThemeUri =
        new Uri("/Obdenix.Controls;component/UI/Controls/DataDebugger/DataDebuggerLightTheme.xaml", UriKind.Relative);

    public static readonly DependencyProperty UseLightProperty =
        DependencyProperty.RegisterAttached(
            "UseLight",
            typeof(bool),
            typeof(DataDebuggerTheme),
            new PropertyMetadata(false, OnUseLightChanged));

    public static readonly DependencyProperty OverridesProperty =
        DependencyProperty.RegisterAttached(
            "Overrides",
            typeof(ResourceDictionary),
            typeof(DataDebuggerTheme),
            new PropertyMetadata(null, OnOverridesChanged));

    public static bool GetUseLight(DependencyObject element)
    {
        return (bool)element.GetValue(UseLightProperty);
    }

    public static void SetUseLight(DependencyObject element, bool value)
    {
        element.SetValue(UseLightProperty, value);
    }

    public static ResourceDictionary GetOverrides(DependencyObject element)
    {
        return (ResourceDictionary)element.GetValue(OverridesProperty);
    }

    public static void SetOverrides(DependencyObject element, ResourceDictionary value)
    {
        element.SetValue(OverridesProperty, value);
    }

    private static void OnOverridesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        // The previous override is removed first, so a new value replaces the old dictionary
        // instead of stacking on it; setting null only removes.
        if (e.OldValue is ResourceDictionary oldOverrides)
        {
            element.Resources.MergedDictionaries.Remove(oldOverrides);
        }

        // The Contains check keeps the same dictionary instance from being merged twice.
        if (e.NewValue is ResourceDictionary newOverrides &&
            !element.Resources.MergedDictionaries.Contains(newOverrides))
        {
            element.Resources.MergedDictionaries.Add(newOverrides);
        }
    }

    private static void OnUseLightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        // Only a change to true acts, and only when no merged dictionary already has this Source;
        // setting false leaves an already merged light theme in place.
        if (e.NewValue is bool useLight && useLight && !ContainsLightTheme(element.Resources))
        {
            element.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = LightThemeUri
            });
        }
    }

    /// <summary>
    /// Checks only the directly merged dictionaries, not dictionaries nested inside them.
    /// </summary>
    private static bool ContainsLightTheme(ResourceDictionary resources)
    {
        foreach (var dictionary in resources.MergedDictionaries)
        {
            if (dictionary.Source == LightThemeUri)
            {
                return true;
            }
        }

        return false;
    }
}
