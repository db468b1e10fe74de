/*
 * Shows a package's colors in two lists, theme colors and other colors, lets the user edit them or
 * switch to another built-in theme, and on OK writes every change back into the package's color
 * properties. SetColors fills _colors, _themeColors and _colorProperties from
 * PackageThemeService.ExtractProjectColors. SetThemesComboBoxSelection and the OK handler both
 * read those fields, so SetColors has to run first. When the theme changes, gradient values are
 * remapped by position: a color or gradient is found in the old theme's list, and the entry at the
 * same index in the new theme's list replaces it.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualBasic.CompilerServices;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer
{


internal partial class ProjectColorsDialog : Controls.ObdenixWindow
{
public ProjectColorsDialog()
            {
            InitializeComponent();
            // SetThemesComboBoxSelection reads _themeColors by key, so it must come after
            // SetColors or it throws on a null dictionary.
            SetColors();
            SetThemesComboBoxSelection();
            // The handler is attached only after the initial selection (and a possible Custom
            // item) is set, so that setup does not run the theme-switch logic.
            ThemesComboBox.SelectionChanged += ThemesComboBox_SelectionChanged;

            }

        /// <summary>
        /// Validates the theme colors, replaces each old color with its edited value in every color
        /// property, and remaps gradient values when the theme was switched. It then stores the
        /// theme name, redraws the screen if needed and closes with DialogResult true.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // Color.ToString gives "#AARRGGBB", so two theme entries with equal ARGB values
                // collapse to one distinct value. The count then falls below _themeColors.Count,
                // and the dialog stays open with a warning.
                if (_themeColors.Select(a => a.Value.Color.ToString().ToLowerInvariant()).Distinct().Count() != _themeColors.Count)
                {
                    MessageBoxHelper.ShowWarning(this, "You can't select the same color twice in the Themes Colors section!");
                    return;
                }

                // "current" is the theme stored in the manifest before this dialog; "selected" is
                // the combo box choice. Their fade and gradient lists are paired by index further
                // down.
                var currentThemeColors = PackageThemeService.GetThemeStyle(PackageThemeService.GetThemeFromName(ThemeInfo.ThemeName));
                var selectedThemeColors = PackageThemeService.GetThemeStyle(PackageThemeService.GetThemeFromName(_currentSelectedTheme));

                var currentFadeColors = currentThemeColors.GetFadeColors().ToList();
                var currentGradiants = currentThemeColors.GetGradiants();
                var currentBackgroundGradiants = currentThemeColors.GetBackgroundGradiants();
                var selectedFadeColors = selectedThemeColors.GetFadeColors();
                var selectedGradiants = selectedThemeColors.GetGradiants();
                var selectedBackgroundGradiants = selectedThemeColors.GetBackgroundGradiants();

                var themeHasChanged = false;

                foreach (var colorProperty in _colorProperties)
                {
                    foreach (var color in AllColorsGridItems)
                    {
                        // SetValue replaces occurrences of OldColor with the edited color string;
                        // a true result marks themeHasChanged, which later triggers the screen
                        // redraw.
                        if (colorProperty.SetValue(color.OldColor, color.Color.ToString()))
                        {
                            if (!themeHasChanged)
                                themeHasChanged = true;
                        }
                    }

                    if (ThemeInfo.ThemeName != _currentSelectedTheme)
                    {
                        // update gradiants so they also get the new theme colors
                        var gradientString = colorProperty.Colors.First().Value;
                        // Empty values and plain "#..." colors are skipped here; any other value
                        // is treated as a serialized gradient.
                        if (gradientString.IsNotNullOrEmpty() && !gradientString.StartsWith("#"))
                        {
                            var gradient = ColorHelper.StringToGradientBrush(gradientString) as System.Windows.Media.LinearGradientBrush;
                            if (gradient != null)
                            {
                                // Keeps the last six characters of each stop's color string,
                                // dropping "#" and the alpha byte, e.g. "#FF123456" becomes
                                // "123456".
                                var gradientColors = gradient.GradientStops.Select(stop => stop.Color.ToString().Substring(stop.Color.ToString().Length - 6)).ToList();
                                if (gradientColors.Count > 1)
                                {
                                    string newGradientString;
                                    // Two equal first stops mean a solid color stored as a
                                    // gradient. Its "#RRGGBB" is found in the current fade list by
                                    // exact, case-sensitive IndexOf. The entry at that index in
                                    // the selected fade list, without its "#", replaces every
                                    // occurrence in the string. If the color is not found,
                                    // continue moves on to the next color property.
                                    if (gradientColors[0].Equals(gradientColors[1]))
                                    {
                                        // No gradient!
                                        var colorToLookUp = $"#{gradientColors[1]}";
                                        var indexInFadeList = currentFadeColors.IndexOf(colorToLookUp);
                                        if (indexInFadeList < 0)
                                            continue;
                                        // Assumes the selected theme's fade list has at least as
                                        // many entries as the current one, since the index comes
                                        // from the current list.
                                        var newColor = selectedFadeColors[indexInFadeList].Substring(1);

                                        newGradientString = gradientString.Replace(gradientColors[1], newColor);
                                    }
                                    else
                                    {
                                        // The first two stop colors form the key that is looked up
                                        // in the current theme's gradient list.
                                        var gradiant = ($"#{gradientColors[0]}", $"#{gradientColors[1]}");

                                        // Gets the corresponding Gradiant for the current theme
                                        var index = currentGradiants.IndexOf(gradiant);
                                        var oldGradientBrush = ColorHelper.StringToGradientBrush(gradientString) as System.Windows.Media.LinearGradientBrush;
                                        System.Windows.Media.LinearGradientBrush newGradientBrush;
                                        // If the pair is not a regular gradient, the background
                                        // gradient list is tried. If it is in neither list, the
                                        // property is skipped and left unchanged.
                                        if (index < 0)
                                        {
                                            var bgIndex = currentBackgroundGradiants.IndexOf(gradiant);
                                            if (bgIndex < 0)
                                                continue;
                                            var selectedGradientColors = selectedBackgroundGradiants[bgIndex];
                                            newGradientBrush = ColorHelper.GetBrushWithReplacedColors(oldGradientBrush, new string[] { selectedGradientColors.Item1, selectedGradientColors.Item2 });
                                        }
                                        else
                                        {
                                            var selectedGradientColors = selectedGradiants[index];
                                            newGradientBrush = ColorHelper.GetBrushWithReplacedColors(oldGradientBrush, new string[] { selectedGradientColors.Item1, selectedGradientColors.Item2 });
                                        }
                                        newGradientString = ColorHelper.GradientBrushToString(newGradientBrush);
                                    }
                                    // Swaps the whole old gradient string for the rebuilt one in
                                    // this property. This path does not set themeHasChanged.
                                    colorProperty.SetValue(gradientString, newGradientString);
                                }
                            }
                        }
                    }
                }
                // _currentSelectedTheme only ever holds a named theme, never "Custom". With Custom
                // selected, the last named theme is stored.
                ThemeInfo.ThemeName = _currentSelectedTheme;

                // Redraws the current designer screen only when the color replacement loop changed
                // at least one property value.
                if (themeHasChanged)
                    MainWindow.Current.SetDesignerScreen(MainWindow.Current.ViewModel.CurrentScreenIndex);

                DialogResult = true;
            });
        }

        #region Themes helper functions

        /// <summary>
        /// Selects the combo box item whose text matches the stored theme name, ignoring case; the
        /// selection becomes null if none matches. Each built-in theme's eleven colors are then
        /// compared, case-insensitively, with the theme rows' original colors. The method returns
        /// at the first theme that matches all eleven; if none matches, a Custom item is added and
        /// selected. Every one of the eleven keys must exist in _themeColors.
        /// </summary>
        private void SetThemesComboBoxSelection()
        {
            _currentSelectedTheme = ThemeInfo.ThemeName;
            this.ThemesComboBox.SelectedItem = ThemesComboBox.Items.Cast<System.Windows.Controls.ComboBoxItem>().FirstOrDefault(a => ((string)a.Content).ToLowerInvariant() == _currentSelectedTheme.ToLowerInvariant());

            // check if theme colors differ -> add custom theme item
            foreach (PackageThemeService.Theme theme in Enum.GetValues(typeof(PackageThemeService.Theme)))
            {
                var style = PackageThemeService.GetThemeStyle(theme);
                if (_themeColors["Background1"].OldColor.ToLowerInvariant() != style.Background1.ToLowerInvariant() ||
                _themeColors["Background2"].OldColor.ToLowerInvariant() != style.Background2.ToLowerInvariant() ||
                _themeColors["Background3"].OldColor.ToLowerInvariant() != style.Background3.ToLowerInvariant() ||
                _themeColors["Foreground"].OldColor.ToLowerInvariant() != style.Foreground.ToLowerInvariant() ||
                _themeColors["Primary"].OldColor.ToLowerInvariant() != style.Primary.ToLowerInvariant() ||
                _themeColors["Highlight1"].OldColor.ToLowerInvariant() != style.Highlight1.ToLowerInvariant() ||
                _themeColors["Highlight2"].OldColor.ToLowerInvariant() != style.Highlight2.ToLowerInvariant() ||
                _themeColors["Highlight3"].OldColor.ToLowerInvariant() != style.Highlight3.ToLowerInvariant() ||
                _themeColors["Signal1"].OldColor.ToLowerInvariant() != style.Signal1.ToLowerInvariant() ||
                _themeColors["Signal2"].OldColor.ToLowerInvariant() != style.Signal2.ToLowerInvariant() ||
                _themeColors["Signal3"].OldColor.ToLowerInvariant() != style.Signal3.ToLowerInvariant())
                    continue;
                else
                    return;
            }
            AddCustomComboBoxItem();
        }

        private void AddCustomComboBoxItem()
        {
            var items = ThemesComboBox.Items;
            // Setting IsSelected makes the new item the combo box selection once it is added.
            var customItem = new System.Windows.Controls.ComboBoxItem { Content = CustomTheme };
            customItem.IsSelected = true;
            items.Add(customItem);
        }
        #endregion

        private void ThemesComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ThemesComboBox.SelectedItem is System.Windows.Controls.ComboBoxItem selected)
            {
                // Content is compared by reference with the CustomTheme constant, which matches
                // the items created from that same constant. Choosing Custom changes no colors.
                if (selected.Content == CustomTheme)
                    return;

                ThemesComboBox.Items.Remove(ThemesComboBox.Items.Cast<System.Windows.Controls.ComboBoxItem>().FirstOrDefault(a => a.Content == CustomTheme));
                // The theme list is detached while its rows are recolored and is re-bound below
                // with freshly built lists.
                ThemeColorsList.ItemsSource = null;

                var selectedThemeName = (string)selected.Content;
                _currentSelectedTheme = selectedThemeName;

                var theme = PackageThemeService.GetThemeStyle(PackageThemeService.GetThemeFromName(selectedThemeName));
                // ConvertFromString throws on a string it cannot parse. The exception leaves the
                // handler partway, with the theme list still unbound.
                _themeColors["Background1"].Color = (Color)ColorConverter.ConvertFromString(theme.Background1);
                _themeColors["Background2"].Color = (Color)ColorConverter.ConvertFromString(theme.Background2);
                _themeColors["Background3"].Color = (Color)ColorConverter.ConvertFromString(theme.Background3);
                _themeColors["Foreground"].Color = (Color)ColorConverter.ConvertFromString(theme.Foreground);
                _themeColors["Primary"].Color = (Color)ColorConverter.ConvertFromString(theme.Primary);
                _themeColors["Highlight1"].Color = (Color)ColorConverter.ConvertFromString(theme.Highlight1);
                _themeColors["Highlight2"].Color = (Color)ColorConverter.ConvertFromString(theme.Highlight2);
                _themeColors["Highlight3"].Color = (Color)ColorConverter.ConvertFromString(theme.Highlight3);
                _themeColors["Signal1"].Color = (Color)ColorConverter.ConvertFromString(theme.Signal1);
                _themeColors["Signal2"].Color = (Color)ColorConverter.ConvertFromString(theme.Signal2);
                _themeColors["Signal3"].Color = (Color)ColorConverter.ConvertFromString(theme.Signal3);

                ThemeColorsList.ItemsSource = ThemeColorGridItems;
                // OtherColorGridItems filters on OldColor, so rebuilding it after a theme switch
                // keeps the same rows.
                OtherColorsList.ItemsSource = OtherColorGridItems;
            }
        }

        /// <summary>
        /// Package color properties whose values the OK handler rewrites.
        /// </summary>
        private List<ColorProperty> _colorProperties;

        /// <summary>
        /// Single colors found in the package; theme colors are filtered out only when a list is
        /// built.
        /// </summary>
        private List<ColorGridItem> _colors;


        // Currently selected theme name..
        private string _currentSelectedTheme;

        /// <summary>
        /// Display text of the extra combo box item shown when the theme colors match no built-in
        /// theme.
        /// </summary>
        private const string CustomTheme = "Custom";

        // The theme colors
        private Dictionary<string, ColorGridItem> _themeColors;

        /// <summary>
        /// Read fresh from MainWindow.Current on each access, so it reflects the currently loaded
        /// package.
        /// </summary>
        private Obdenix.Designer.DataModels.ThemeInfo ThemeInfo => MainWindow.Current.ViewModel.Package.Manifest.Theme;

        public void SetColors()
        {
            var (colors, themeColors, colorProperties) = UI.DesignerTemplates.PackageThemeService.ExtractProjectColors(MainWindow.Current.ViewModel.Package);

            // Drops empty values and values containing "|", so only single colors become rows.
            _colors = colors.Where(x => x.Color.IsNotNullOrEmpty() && !x.Color.Contains("|"))
                .Select(a => new ColorGridItem((Color)ColorConverter.ConvertFromString(a.Color), a.Color, a.Count, a.Title)).ToList();
            // Theme rows get count 1 and tag "theme". ColorPicker_SelectedColorChanged reads that
            // tag from the sender to tell theme edits apart.
            _themeColors = themeColors
                .Select(cp => new KeyValuePair<string, ColorGridItem>(cp.Key, new ColorGridItem((Color)ColorConverter.ConvertFromString(cp.Value.Color), cp.Value.Color, 1, cp.Value.Title, tag: "theme")))
                .ToDictionary(x => x.Key, x => x.Value);
            _colorProperties = colorProperties;

            this.ThemeColorsList.ItemsSource = ThemeColorGridItems;
            this.OtherColorsList.ItemsSource = OtherColorGridItems;
        }

        private List<ColorGridItem> ThemeColorGridItems => _themeColors.Select(a => a.Value).ToList();
        /// <summary>
        /// Excludes any color whose original value equals a theme row's original value, ignoring
        /// case, so a color is listed only once in the dialog.
        /// </summary>
        private List<ColorGridItem> OtherColorGridItems => _colors.Where(otherColor => !_themeColors.Any(themeColor => themeColor.Value.OldColor.ToLowerInvariant() == otherColor.OldColor.ToLowerInvariant())).ToList();
        /// <summary>
        /// Unlike OtherColorGridItems, this filters on the theme rows' current Color string, which
        /// is in "#AARRGGBB" form. An other color whose OldColor textually equals a theme's edited
        /// color is dropped. A color that matches only a theme's original value stays in, next to
        /// that theme row.
        /// </summary>
        private List<ColorGridItem> AllColorsGridItems
        {
            get
            {
                var allColors = _colors.Where(otherColor => !_themeColors.Any(themeColor => themeColor.Value.Color.ToString().ToLowerInvariant() == otherColor.OldColor.ToLowerInvariant())).ToList();
                allColors.AddRange(_themeColors.Select(a => a.Value).ToList());
                return allColors;
            }
        }

        /// <summary>
        /// Editing a theme color means the colors no longer follow a named theme. The first such
        /// edit adds and selects Custom, and the selection handler returns early for that item.
        /// </summary>
        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if ((string)((System.Windows.FrameworkElement)sender).Tag == "theme")
                if (ThemesComboBox.Items.Cast<System.Windows.Controls.ComboBoxItem>().FirstOrDefault(a => a.Content == CustomTheme) is null)
                    AddCustomComboBoxItem();
        }

        /// <summary>
        /// Closes with DialogResult true without applying any edits.
        /// </summary>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () => { DialogResult = true; });
    }
}
