/*
 * Shows and edits the text style named by Value: Title and Subtitle popups use a fixed name, and
 * other popups take the name from the enclosing StringPropertyEditor. On open, a clone of the
 * matching package style becomes CurrentStyle, its setters are loaded into the Style* properties,
 * and the family list is filled once. Each Style* setter writes into the matching setter of
 * CurrentStyle and recomputes HasChanges against the stored package style. The update button
 * passes the current values to the font manager under the style's name. The create button asks for
 * a new unique name and creates a style from the same values.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using ItemCollection = Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection;

namespace Obdenix.Designer.Controls;

public partial class FontSelectionPopup : INotifyPropertyChanged
{
    /// <summary>
    /// Defaults to false; CheckIfChangesWereMade does nothing while it is false.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register("IsOpen", typeof(bool), typeof(FontSelectionPopup), new PropertyMetadata(false));

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private bool _editExistingFont;
    private StyleInfo _currentStyle;
    /// <summary>
    /// Starts empty; the Opened handler fills it only while it is empty, so the list is built on
    /// first open and kept afterwards.
    /// </summary>
    private ItemCollection _existingFonts = new ItemCollection();
    private bool _hasChanges;
    /// <summary>
    /// These are the starting values; they are not reset on open, so a style without a given setter
    /// shows whatever value was loaded last.
    /// </summary>
    private double _styleFontSize = 30;
    private string _styleFontFamily = "Arial";
    private string _styleFontColor = "#000000";
    private string _styleFontWeight = "Normal";
    private string _styleTextDecorations = "None";
    private string _styleFontStyle = "None";
    private FontSelectionPopupType _fontSelectionPopupType;

    public bool HasChanges
    {
        get => _hasChanges;
        set
        {
            _hasChanges = value;
            OnPropertyChanged("HasChanges");
        }
    }

    public StyleInfo CurrentStyle
    {
        get => _currentStyle;
        set
        {
            _currentStyle = value;
            OnPropertyChanged("CurrentStyle");

            // CurrentStyleName is derived from _currentStyle, so it needs a notification at the
            // same time.
            OnPropertyChanged("CurrentStyleName");
        }
    }

    public string CurrentStyleName => _currentStyle?.Name;

    public ItemCollection ExistingFonts
    {
        get => _existingFonts;
        set
        {
            _existingFonts = value;
            OnPropertyChanged("ExistingFonts");
        }
    }

    private string Value
    {
        get
        {
            // Title and Subtitle popups always target the styles named "title" and "subtitle";
            // other types yield null when there is no StringPropertyEditor ancestor.
            if (FontSelectionPopupType == FontSelectionPopupType.Title)
            {
                return "title";
            }

            if (FontSelectionPopupType == FontSelectionPopupType.Subtitle)
            {
                return "subtitle";
            }

            return UIHelpers.TryFindParent<StringPropertyEditor>(this)?.Value;
        }
    }

    public FontSelectionPopupType FontSelectionPopupType
    {
        get => _fontSelectionPopupType;
        set
        {
            _fontSelectionPopupType = value;

            // Only these two types collapse OnMorePanel, and no branch makes it visible again.
            if (value == FontSelectionPopupType.Subtitle || value == FontSelectionPopupType.Title)
            {
                OnMorePanel.Visibility = Visibility.Collapsed;
            }
        }
    }

    public double StyleFontSize
    {
        get => _styleFontSize;
        set
        {
            // Sizes below 1 throw before anything is stored, so neither the field nor the style
            // setter changes; 0.5 is rejected, while 1 is accepted.
            if (value < 1)
            {
                throw new StylePropertyValidationException(ResourcesHelper.GetValue("_General_TheFontSizeMustAtLeastBe1_"));
            }

            _styleFontSize = value;
            OnPropertyChanged("StyleFontSize");

            // Written as invariant-culture text, so 12.5 becomes "12.5" whatever the UI culture
            // is, which is the form SetSettersValuesForStyle parses.
            UpdateSelectedStyleProperty("FontSize", value.ToString(CultureInfo.InvariantCulture));
        }
    }

    public string StyleFontFamily
    {
        get => _styleFontFamily;
        set
        {
            _styleFontFamily = value;
            OnPropertyChanged("StyleFontFamily");

            UpdateSelectedStyleProperty("FontFamily", value);
        }
    }

    public string StyleFontColor
    {
        get => _styleFontColor;
        set
        {
            // Unlike the other Style* setters, this one skips the notification and the setter
            // update when the color is unchanged.
            if (_styleFontColor != value)
            {
                _styleFontColor = value;
                OnPropertyChanged("StyleFontColor");

                UpdateSelectedStyleProperty("Foreground", value);
            }
        }
    }

    public string StyleFontWeight
    {
        get => _styleFontWeight;
        set
        {
            _styleFontWeight = value;
            OnPropertyChanged("StyleFontWeight");

            UpdateSelectedStyleProperty("FontWeight", value);
        }
    }

    public string StyleTextDecorations
    {
        get => _styleTextDecorations;
        set
        {
            _styleTextDecorations = value;
            OnPropertyChanged("StyleTextDecorations");

            UpdateSelectedStyleProperty("TextDecorations", value);
        }
    }

    public string StyleFontStyle
    {
        get => _styleFontStyle;
        set
        {
            _styleFontStyle = value;
            OnPropertyChanged("StyleFontStyle");

            UpdateSelectedStyleProperty("FontStyle", value);
        }
    }

    public FontSelectionPopup()
    {
        InitializeComponent();

        // Binds the XAML to the popup's own properties.
        DataContext = this;
    }

    private void FontSelectionPopup_Opened(object sender, EventArgs e)
    {
        // The result is null when no package style's name equals Value, or when the clone is not a
        // StyleInfo.
        CurrentStyle = ObdenixProject.Package.Styles.FirstOrDefault(style => style.Name.Equals(Value))?.Clone() as StyleInfo;

        if (ExistingFonts.Count == 0)
        {
            // The base list comes from ControlInfoFontFamilyItemsSource; families already used by
            // package styles are appended only when no item has the same display name.
            ExistingFonts = new ControlInfoFontFamilyItemsSource().GetValues();

            foreach (var singleFont in ObdenixProject.Package.Styles
                         .SelectMany(ps => ps.Setters)
                         .OfType<StyleSetterInfo>()
                         .Where(s => s.Property == "FontFamily")
                         .Select(s => s.Value)
                         .Where(value => !value.StartsWith("~CF://", StringComparison.OrdinalIgnoreCase))
                         .Distinct()
                         .ToList())
            {
                if (!ExistingFonts.Any(i => i.DisplayName == singleFont))
                {
                    ExistingFonts.Add(singleFont);
                }
            }
        }

        // Changes are measured from the moment the popup opens.
        HasChanges = false;

        SetSettersValuesForStyle();
    }

    private void FontSelectionPopup_Closed(object sender, EventArgs e)
    {
        // After closing, CurrentStyle is an empty StyleInfo, so Style* edits find no setter to
        // update.
        CurrentStyle = new StyleInfo();
    }

    private void UpdateButton_Click(object sender, RoutedEventArgs e)
    {
        UpdateFontValue();
        // HasChanges is recomputed after the font manager update, comparing against the package
        // style as it now stands.
        CheckIfChangesWereMade();
    }

    private void CreateButton_Click(object sender, RoutedEventArgs e)
    {
        CreateFont();

        // Name is set by CreateFont only when the dialog is confirmed; the enclosing
        // FontPropertyEditor then takes it as Value and rebuilds its list.
        if (Name.IsNotNullOrEmpty())
        {
            var stringPropertyEditor = UIHelpers.TryFindParent<FontPropertyEditor>(this);
            stringPropertyEditor.Value = Name;
            stringPropertyEditor.UpdateFontSelectionBoxItems();
        }
    }

    private void OnMoreButtonClick(object sender, RoutedEventArgs e)
    {
        // The dialog is modal, owned by the main window, and shown through TryRunWithDispatcher on
        // this popup's window.
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            var fontManageDialog = new FontManageDialog() { Owner = global::Obdenix.Designer.MainWindow.Current };
            fontManageDialog.ShowDialog();
        });
    }

    private void CheckIfChangesWereMade()
    {
        // Nothing is compared when no style is named or the popup is closed.
        if (Value.IsNullOrEmpty() || IsOpen == false)
        {
            return;
        }

        CheckIfChangesWereMadeLoop();
    }

    private void UpdateFontValue()
    {
        this.TryRun(() =>
        {
            // The style name goes through ConvertToValidName before it is used as the key for
            // UpdateStyle.
            var family = ConvertHelper.ConvertToValidName(Value);

            // Six setters come from the current Style* values; font size is passed as a double,
            // and the rest as strings.
            var style = new System.Windows.Style();

            style.Setters.Add(new Setter(TextBlock.ForegroundProperty, StyleFontColor));
            style.Setters.Add(new Setter(TextBlock.FontSizeProperty, StyleFontSize));
            style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, StyleFontFamily));
            style.Setters.Add(new Setter(TextBlock.FontStyleProperty, StyleFontStyle));
            style.Setters.Add(new Setter(TextBlock.FontWeightProperty, StyleFontWeight));
            style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, StyleTextDecorations));

            MainWindow.Current.ViewModel.FontManager.UpdateStyle(family, style);
        });
    }

    private void CreateFont()
    {
        this.TryRun(() =>
        {
            var styles = ObdenixProject.Package.Styles;
            // The suggested name starts from the current style's name, then Value, then empty, and
            // NameHelper makes it unique among the existing style names.
            var defaultName = NameHelper.CreateUniqueName(_currentStyle?.Name ?? Value ?? string.Empty, styles.Select(f => f.Name).ToArray());

            // ValidateFontName is handed to the dialog so it can refuse a name already used by a
            // style.
            var dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("FontManageDialog_CreateFont"), defaultName, ResourcesHelper.GetValue("FontSelectionPopup_FontName"), ValidateFontName, true) { Owner = MainWindow.Current };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Reached only after the dialog is confirmed; cancelling leaves Name unchanged.
            Name = dialog.NewValue;

            var style = new Style();

            style.Setters.Add(new Setter(TextBlock.ForegroundProperty, StyleFontColor));
            style.Setters.Add(new Setter(TextBlock.FontSizeProperty, StyleFontSize));
            style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, StyleFontFamily));
            style.Setters.Add(new Setter(TextBlock.FontStyleProperty, StyleFontStyle));
            style.Setters.Add(new Setter(TextBlock.FontWeightProperty, StyleFontWeight));
            style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, StyleTextDecorations));

            // The newly created style becomes CurrentStyle.
            CurrentStyle = MainWindow.Current.ViewModel.FontManager.CreateStyle(Name, style);
        });
    }

    private bool ValidateFontName(string name)
    {
        // The == comparison is case-sensitive, so "Title" and "title" count as different names.
        if (ObdenixProject.Package.Styles.Any(f => f.Name == name))
        {
            MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("_General_ThisNameIsAlreadyUsedByAnotherFont"));
            return false;
        }

        return true;
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void SetSettersValuesForStyle()
    {
        if (CurrentStyle == null)
        {
            return;
        }

        // The package's font resources are used to refresh the family names of file-backed fonts.
        var fonts = ObdenixProject.Package.Resources.GetFonts();

        // Each assignment goes through a Style* setter, which also writes into CurrentStyle and
        // recomputes HasChanges; the reset at the end clears whatever those recomputations set.
        foreach (var setter in CurrentStyle.Setters)
        {
            switch (setter.Property)
            {
                case "FontSize":
                    // Parsed with invariant culture to match the stored format; a value below 1
                    // throws from StyleFontSize.
                    StyleFontSize = double.Parse(setter.Value, CultureInfo.InvariantCulture);
                    break;

                case "Foreground":
                    StyleFontColor = setter.Value;
                    break;

                case "FontFamily":
                    // Check for file resource
                    if (setter.Value.StartsWith("ts-pbmxdata:"))
                    {
                        // check if the font resource exists
                        if (!FontData.TryParseFromXaml(setter.Value, out var parsedFontData))
                        {
                            // A value that cannot be parsed leaves StyleFontFamily unchanged and
                            // moves on to the next setter.
                            continue;
                        }

                        // A resource is matched by path; when its family name now differs, the
                        // data is rebuilt with that name and the same path before it is turned
                        // back into XAML.
                        var foundFontData = fonts.FirstOrDefault(i => i.Path.Equals(parsedFontData.Path));
                        if (foundFontData != null)
                        {
                            // update family name, the font might have been updated
                            if (!foundFontData.FamilyName.Equals(parsedFontData.FamilyName))
                            {
                                parsedFontData = new FontData(foundFontData.FamilyName, parsedFontData.Path);
                            }
                        }

                        StyleFontFamily = parsedFontData.ToXaml();
                    }
                    else
                        // handle normal font family
                    {
                        StyleFontFamily = setter.Value;
                    }
                    break;

                case "FontStyle":
                    StyleFontStyle = setter.Value;
                    break;

                case "FontWeight":
                    StyleFontWeight = setter.Value;
                    break;

                case "TextDecorations":
                    // Only "Underline" is applied; any other stored decoration is shown as "None".
                    if (setter.Value == "Underline")
                    {
                        StyleTextDecorations = "Underline";
                    }
                    else
                    {
                        StyleTextDecorations = "None";
                    }
                    break;
            }
        }

        HasChanges = false;
    }

    private void UpdateSelectedStyleProperty(string property, string value)
    {
        // Only an existing setter for the property is changed; without a CurrentStyle or a
        // matching setter, only HasChanges is recomputed.
        var setter = CurrentStyle?.Setters.FirstOrDefault(x => x.Property == property);

        if (setter != null)
        {
            if (setter.Value != value)
            {
                setter.Value = value;
            }
        }

        CheckIfChangesWereMade();
    }

    private void CheckIfChangesWereMadeLoop()
    {
        // Compares against the package's stored style rather than CurrentStyle; HasChanges ends
        // true if any of the six tracked setters differs, and other properties are ignored.
        var style = ObdenixProject.Package.Styles.FirstOrDefault(style => style.Name.Equals(Value));

        if (style == null)
        {
            return;
        }

        HasChanges = false;

        foreach (var setter in style.Setters)
        {
            switch (setter.Property)
            {
                case "Foreground":
                    if (setter.Value != StyleFontColor)
                    {
                        HasChanges = true;
                    }
                    break;

                case "FontSize":
                    // For example, a stored "30" against StyleFontSize 30 gives "30", which is no
                    // change, while 30.5 gives "30.5", which counts as a change.
                    if (StyleFontSize.ToString(CultureInfo.InvariantCulture).IsNotNullOrEmpty() && setter.Value != StyleFontSize.ToString(CultureInfo.InvariantCulture))
                    {
                        HasChanges = true;
                    }
                    break;

                case "FontFamily":
                    if (setter.Value != StyleFontFamily)
                    {
                        HasChanges = true;
                    }
                    break;

                case "FontStyle":
                    if (setter.Value != StyleFontStyle)
                    {
                        HasChanges = true;
                    }
                    break;

                case "FontWeight":
                    if (setter.Value != StyleFontWeight)
                    {
                        HasChanges = true;
                    }
                    break;

                case "TextDecorations":
                    if (setter.Value != StyleTextDecorations)
                    {
                        HasChanges = true;
                    }
                    break;
            }
        }
    }
}
