/*
 * Runs a WPF window where the project's text styles are listed, previewed and edited, added,
 * duplicated, renamed, deleted, imported from and exported to .pbsx JSON files, and then written
 * back to the project package. The constructor builds FontsList from
 * ObdenixProject.Package.Styles. Selecting an item makes SetSettersValuesForStyle push each of its
 * setters into the Style* properties. Each Style* setter raises PropertyChanged, refreshes the
 * PreviewText sample where it affects the font, and writes the value back into the selected item's
 * matching setter through UpdateSelectedStyleProperty. OnSaveButtonClick writes the list to the
 * package through the main window's FontManager. The static FontItemsChanged event is raised on
 * Save or Close only when _isFontItemsChanged was set by a list or name change.
 */
#nullable disable
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Obdenix.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

#nullable enable

namespace Obdenix.Designer;

internal partial class FontManageDialog : ObdenixWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Set by any CollectionChanged on FontsList and by a rename. Renames are tracked by hand
    /// because they change an item without changing the collection.
    /// </summary>
    private bool _isFontItemsChanged = false;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Static, so subscribers need no reference to a dialog instance. It is raised with a null
    /// sender and null args.
    /// </summary>
    public static event EventHandler? FontItemsChanged;

    public ICommand ImportCommand { get; set; } = null!;

    public ICommand ExportCommand { get; set; } = null!;

    private bool _backgroundToggle;

    /// <summary>
    /// Backs the dark preview background switch. It is read from settings in the constructor and
    /// persisted only when Save is clicked.
    /// </summary>
    public bool BackgroundToggle
    {
        get => _backgroundToggle;
        set
        {
            _backgroundToggle = value;
            OnPropertyChanged(nameof(BackgroundToggle));

            UpdatePreviewBackground();
        }
    }

    private FontManagerItem? _selectedStyle;

    /// <summary>
    /// Every assignment, including a reselection of the same item, reloads the Style* properties
    /// from that item's setters.
    /// </summary>
    public FontManagerItem? SelectedStyle
    {
        get => _selectedStyle;
        set
        {
            _selectedStyle = value;
            OnPropertyChanged(nameof(SelectedStyle));

            SetSettersValuesForStyle();
        }
    }

    private double _styleFontSize = 30;

    public double StyleFontSize
    {
        get => _styleFontSize;
        set
        {
            // Values below 1, for example 0.5, throw before the field is stored, so the previous
            // size stays in place.
            if (value < 1) throw new StylePropertyValidationException(ResourcesHelper.GetValue("_General_TheFontSizeMustAtLeastBe1_"));

            _styleFontSize = value;
            OnPropertyChanged(nameof(StyleFontSize));

            UpdateSelectedStyleProperty("FontSize", value.ToString());
        }
    }

    private string _styleFontFamily = "Arial";

    public string StyleFontFamily
    {
        get => _styleFontFamily;
        set
        {
            _styleFontFamily = value;
            OnPropertyChanged(nameof(StyleFontFamily));

            // PreviewText is a named XAML element and is null until InitializeComponent has run.
            if (PreviewText != null && StyleFontFamily != null)
            {
                // A value that FontData can parse is previewed from its own data. Anything else is
                // resolved by name through ObdenixCustomInternalFonts, which also takes the
                // current style and weight into account.
                if (FontData.TryParse(value, out var newFont))
                {
                    PreviewText.FontFamily = newFont!.ToFontFamily();
                }
                else
                {
                    PreviewText.FontFamily =
                        ObdenixCustomInternalFonts.GetFontFamilyOrFallback(value, StyleFontStyle, StyleFontWeight);
                }
            }

            UpdateSelectedStyleProperty("FontFamily", value);
        }
    }

    private string _styleFontWeight = "Normal";

    public string StyleFontWeight
    {
        get => _styleFontWeight;
        set
        {
            _styleFontWeight = value;
            OnPropertyChanged(nameof(StyleFontWeight));

            // Only local fonts are re-resolved here, because their family lookup depends on
            // weight. Other families keep the preview font they already have.
            if (ObdenixCustomInternalFonts.IsFontALocalItem(StyleFontFamily))
            {
                PreviewText.FontFamily =
                    ObdenixCustomInternalFonts.GetFontFamilyOrFallback(StyleFontFamily, StyleFontStyle, value);
            }

            UpdateSelectedStyleProperty("FontWeight", value);
        }
    }

    private string _styleTextDecorations = "None";

    public string StyleTextDecorations
    {
        get => _styleTextDecorations;
        set
        {
            _styleTextDecorations = value;
            OnPropertyChanged(nameof(StyleTextDecorations));

            UpdateSelectedStyleProperty("TextDecorations", value);
        }
    }

    private string _styleFontStyle = "Normal";

    public string StyleFontStyle
    {
        get => _styleFontStyle;
        set
        {
            _styleFontStyle = value;
            OnPropertyChanged(nameof(StyleFontStyle));

            // Mirrors the weight setter: a local font's family is looked up again with the new
            // style and the current weight.
            if (ObdenixCustomInternalFonts.IsFontALocalItem(StyleFontFamily))
            {
                PreviewText.FontFamily =
                    ObdenixCustomInternalFonts.GetFontFamilyOrFallback(StyleFontFamily, value, StyleFontWeight);
            }

            UpdateSelectedStyleProperty("FontStyle", value);
        }
    }

    private string _styleFontColor = "#000000";

    public string StyleFontColor
    {
        get => _styleFontColor;
        set
        {
            // Unlike the other Style* setters, this one skips notification and write-back when the
            // colour is unchanged.
            if (_styleFontColor != value)
            {
                _styleFontColor = value;
                OnPropertyChanged(nameof(StyleFontColor));

                UpdateSelectedStyleProperty("Foreground", value);
            }
        }
    }

    private Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection? _existingFonts;

    public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection? ExistingFonts
    {
        get => _existingFonts;
        set
        {
            _existingFonts = value;
            OnPropertyChanged(nameof(ExistingFonts));
        }
    }

    private ObservableCollection<FontManagerItem>? _fontsList;

    public ObservableCollection<FontManagerItem>? FontsList
    {
        get => _fontsList;
        set
        {
            _fontsList = value;
            OnPropertyChanged(nameof(FontsList));
        }
    }

    public FontManageDialog() : this(null)
    {

    }

    /// <summary>
    /// When selectedName matches no style, or is blank, the first style is selected. First throws
    /// if the package has no styles.
    /// </summary>
    public FontManageDialog(string? selectedName)
    {
        this.TryRun(() =>
        {
            InitializeComponent();

            var styles = ObdenixProject.Package.Styles;

            var stylesList = new ObservableCollection<FontManagerItem>();

            foreach (var style in styles.Sort())
            {
                // OriginalName records the name at load time so that OnSaveButtonClick can detect
                // renames. Items created later in the dialog leave it unset.
                stylesList.Add(new FontManagerItem
                {
                    Font = style.Clone() as StyleInfo,
                    IsDefaultFont = DefaultFonts.List.Contains(style.Name),
                    OriginalName = style.Name
                });
            }

            this.FontsList = stylesList;
            // Subscribed only after the initial fill, so loading the list does not mark it as
            // changed.
            this.FontsList.CollectionChanged += this.FontsListOnCollectionChanged;

            if (selectedName.IsNotNullOrWhiteSpace())
            {
                var selected = FontsList.FirstOrDefault(f => f.Font.Name == selectedName);

                SelectedStyle = selected ?? FontsList.First();
            }
            else
            {
                SelectedStyle = FontsList.First();
            }

            var controlFontFamilyItemsSource = new ControlInfoFontFamilyItemsSource();
            ExistingFonts = controlFontFamilyItemsSource.GetValues();

            foreach (var fontFamily in 
                     (from f in FontsList 
                      from s in f.Font.Setters.OfType<StyleSetterInfo>() 
                      where s.Property == "FontFamily" 
                      select s.Value into value 
                      where !value.StartsWith("~CF://", StringComparison.OrdinalIgnoreCase) 
                      select value).Distinct().ToList())
            {
                if (!ExistingFonts.Any(i => i.DisplayName == fontFamily))
                {
                    ExistingFonts.Add(fontFamily);
                }
            }

            SetSettersValuesForStyle();

            ImportCommand = new RelayCommand(OnImportCommandExecuted);
            ExportCommand = new RelayCommand(OnExportCommandExecuted);

            // Assigned last, so the setter's UpdatePreviewBackground call can find PreviewBorder
            // already created.
            BackgroundToggle = SettingsHelper.ReadBackgroundToggle();

        });
    }

    private void FontsListOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => _isFontItemsChanged = true;

    /// <summary>
    /// Turns a StyleInfo into a WPF Style for TextBlock. Setter properties other than the six named
    /// cases are dropped. A null input yields the dialog's default values of black, 30, Arial,
    /// Normal, Normal and None, which OnAddButtonClick uses for new styles.
    /// </summary>
    private static Style CreateStyle(StyleInfo? style)
    {
        var result = new Style();

        if (style != null)
        {
            foreach (var setterInfo in style.Setters)
            {
                switch (setterInfo.Property)
                {
                    case "FontSize":
                        result.Setters.Add(new Setter(TextBlock.FontSizeProperty, setterInfo.Value));
                        break;
                    case "Foreground":
                        result.Setters.Add(new Setter(TextBlock.ForegroundProperty, setterInfo.Value));
                        break;
                    case "FontFamily":
                        result.Setters.Add(new Setter(TextBlock.FontFamilyProperty, setterInfo.Value));
                        break;
                    case "FontStyle":
                        result.Setters.Add(new Setter(TextBlock.FontStyleProperty, setterInfo.Value));
                        break;
                    case "FontWeight":
                        result.Setters.Add(new Setter(TextBlock.FontWeightProperty, setterInfo.Value));
                        break;
                    case "TextDecorations":
                        result.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, setterInfo.Value));
                        break;
                }
            }
        }
        else
        {
            result.Setters.Add(new Setter(TextBlock.ForegroundProperty, "#000000"));
            result.Setters.Add(new Setter(TextBlock.FontSizeProperty, 30));
            result.Setters.Add(new Setter(TextBlock.FontFamilyProperty, "Arial"));
            result.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
            result.Setters.Add(new Setter(TextBlock.FontWeightProperty, "Normal"));
            result.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
        }

        return result;
    }

    /// <summary>
    /// Assigns each setter through the Style* properties, so every assignment also refreshes the
    /// preview and writes its value back to the same setter. That write-back is harmless here
    /// because UpdateSelectedStyleProperty only writes when the text differs.
    /// </summary>
    private void SetSettersValuesForStyle()
    {
        if (SelectedStyle == null)
        {
            return;
        }

        // Font resources are fetched once so that FontFamily setters can be matched against
        // resources by path.
        var resources = ObdenixProject.Package.Resources.GetFonts();

        foreach (var setter in SelectedStyle.Font.Setters)
        {
            switch (setter.Property)
            {
                case "FontSize":
                    StyleFontSize = double.Parse(setter.Value);
                    break;
                case "Foreground":
                    StyleFontColor = setter.Value;
                    break;
                case "FontStyle":
                    StyleFontStyle = setter.Value;
                    break;
                case "FontWeight":
                    StyleFontWeight = setter.Value;
                    break;
                case "TextDecorations":
                    // Only "Underline" is applied from the setter here. Any other TextDecorations
                    // value is shown as "None".
                    StyleTextDecorations = setter.Value == "Underline" ? "Underline" : "None";
                    break;
                case "FontFamily":
                    // Values with this prefix are parsed by FontData.TryParseFromXaml. If no parse
                    // is possible, neither the preview nor StyleFontFamily changes.
                    if (setter.Value.StartsWith("ts-pbmxdata:"))
                    {
                        if (FontData.TryParseFromXaml(setter.Value, out var parsedFontData))  
                        {
                            var currentData = resources.FirstOrDefault(i => i.Path.Equals(parsedFontData!.Path));

                            // When a resource with the same Path now reports a different family
                            // name, the resource's name is used, and it is stored back as XAML
                            // through StyleFontFamily.
                            if (currentData != null && !currentData.FamilyName.Equals(parsedFontData.FamilyName))
                                parsedFontData = new FontData(currentData.FamilyName, parsedFontData.Path);
                            
                            PreviewText.FontFamily = parsedFontData.ToFontFamily();
                            StyleFontFamily = parsedFontData.ToXaml();
                        }
                    }
                    else
                    {
                        var newFontFamily = setter.Value;

                        // The preview is set before StyleFontFamily, and the StyleFontFamily
                        // setter then resolves the preview font again from the same value.
                        PreviewText.FontFamily =
                            ObdenixCustomInternalFonts.GetFontFamilyOrFallback(newFontFamily, StyleFontStyle,
                                StyleFontWeight);
                        StyleFontFamily = newFontFamily;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Only existing setters are updated. A property the style has no setter for is not added, so
    /// that edit is not kept in the style.
    /// </summary>
    private void UpdateSelectedStyleProperty(string property, string value)
    {
        var item = SelectedStyle.Font.Setters.FirstOrDefault(x => x.Property == property);

        if (item != null)
        {
            if(item.Value != value)
                item.Value = value;
        }
    }

    private void UpdatePreviewBackground()
    {
        if (PreviewBorder != null)
        {
            // On the toggle, a fixed dark gray of RGB 45,45,45 is used. Off, the brush comes from
            // the EmptyStateBackground resource.
            PreviewBorder.Background = BackgroundToggle
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 45, 45))
                : FindResource("EmptyStateBackground") as System.Windows.Media.SolidColorBrush;
        }
    }

    /// <summary>
    /// Opens the button's own ContextMenu directly below it on a normal click.
    /// </summary>
    private void OnMenuButtonClick(object sender, RoutedEventArgs e)
    {
        var button = sender as Button;
        var contextMenu = button!.ContextMenu!;

        contextMenu.PlacementTarget = button;
        contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        contextMenu.IsOpen = true;
    }

    private void OnImportCommandExecuted(object parameter)
    {
        this.TryRun(() =>
        {
            var dialog = new OpenFileDialog()
            {
                DefaultExt = ".pbsx",
                Filter = "Obdenix Fonts (*.pbsx)|*.pbsx"
            };

            var result = dialog.ShowDialog(this);
            if (result.GetValueOrDefault())
            {
                var content = File.ReadAllText(dialog.FileName);
                // The file is expected to hold the JSON array written by OnExportCommandExecuted.
                var fonts = JsonConvert.DeserializeObject<StyleInfoCollection>(content)!;

                var allFonts = ObdenixProject.Package.Resources.GetFonts();

                var hasInvalidFonts = false;

                foreach (var fontInfo in fonts)
                {
                    var fontFamilySetter = fontInfo.Setters["FontFamily"];
                    if (fontFamilySetter != null
                        && fontFamilySetter.Value.StartsWith("~CF://")
                        && FontData.TryParse(fontFamilySetter.Value, out var fd)
                        && allFonts.FirstOrDefault(i => i.Path.Equals(fd!.Path)) == null)
                    {
                        hasInvalidFonts = true;
                        break;
                    }
                }

                if (!hasInvalidFonts)
                {
                    // The import replaces the entire list. The Clear sets _isFontItemsChanged, and
                    // imported items carry no OriginalName, so Save treats them as new or updated
                    // styles, not renames.
                    FontsList!.Clear();

                    foreach (var font in fonts)
                    {
                        var item = new FontManagerItem { Font = font, IsDefaultFont = DefaultFonts.List.Contains(font.Name) };

                        FontsList.Add(item);
                    }

                    foreach (var fontInfo in fonts)
                    {
                        var existingFont = FontsList.FirstOrDefault(style => style.Font.Name.Equals(fontInfo.Name));
                        if (existingFont != null)
                        {
                            existingFont.Font = fontInfo;
                        }
                        else
                        {
                            var item = new FontManagerItem { Font = fontInfo, IsDefaultFont = DefaultFonts.List.Contains(fontInfo.Name) };
                            FontsList.Add(item);
                        }
                    }

                    // The selection is reset to the first item, so the editors show imported data
                    // and not a removed item.
                    SelectedStyle = FontsList.First();

                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("FontManageDialog_FontsImported_"));
                }
                else
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("FontManageDialog_FontsCannotBeImported_OneOfTheCustomFontFilesIsNotPresentInR"));
                }
            }
        });
    }

    private void OnExportCommandExecuted(object parameter)
    {
        this.TryRun(() =>
        {
            var dialog = new SaveFileDialog
            {
                Filter = "Obdenix Styles (*.pbsx)|*.pbsx|All files (*.*)|*.*"
            };

            var result = dialog.ShowDialog(this);
            if (result.GetValueOrDefault())
            {
                // Only each item's StyleInfo is serialized. IsDefaultFont and OriginalName are not
                // written, and the import recomputes IsDefaultFont from the name.
                var styles = new ObservableCollection<StyleInfo>();

                foreach (var item in FontsList!)
                {
                    styles.Add(item.Font);
                }

                var content = JsonConvert.SerializeObject(styles);
                File.WriteAllText(dialog.FileName, content);

                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("FontManageDialog_FontsSaved_"));
            }
        });
    }

    private void CopyFontStyle(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            var button = sender as Button;
            // The clicked button's DataContext is the list item its template is bound to. A button
            // with any other context does nothing.
            if (((FrameworkElement) button!).DataContext is not FontManagerItem item)
            {
                return;
            }

            if (item.Font.Clone() is not StyleInfo fontInfo)
            {
                return;
            }

            // Suggests a name derived from the source name and checked against all current names,
            // as the starting text of the input dialog.
            var newName = NameHelper.CreateUniqueName(fontInfo.Name, FontsList!.Select(f => f.Font.Name).ToArray());

            var dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("FontManageDialog_DuplicateFont"), newName,
                    ResourcesHelper.GetValue("_General_Name"),
                    ValidateFontName)
            {
                Owner = this
            };

            var result = dialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            // The name is checked again after the dialog closes. ValidateFontName already rejects
            // duplicates during input, so this branch only catches names that were not validated.
            if (!FontsList!.Any(f => f.Font.Name == dialog.NewValue))
            {
                fontInfo.Name = dialog.NewValue;

                var newItem = new FontManagerItem
                {
                    Font = fontInfo,
                    IsDefaultFont = false
                };
                FontsList.Add(newItem);
                SelectedStyle = newItem;
            }
            else
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ThisNameIsAlreadyUsedByAnotherFont"));
            }
        });
    }

    private void RenameFontStyle(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            var button = sender as Button;
            if (((FrameworkElement) button!).DataContext is not FontManagerItem item)
            {
                return;
            }

            // Items whose names are in DefaultFonts.List cannot be renamed. The call returns
            // without any message.
            if (item.IsDefaultFont)
            {
                return;
            }

            var dialog = new GeneralTextInputDialog(
                    ResourcesHelper.GetValue("_General_Rename"), item.Font.Name,
                    ResourcesHelper.GetValue("_General_Name"),
                    name => name.Equals(item.Font.Name) || ValidateFontName(name))
            {
                Owner = this
            };

            var result = dialog.ShowDialog();

            if (result != true)
            {
                return;
            }

            if (dialog.NewValue.Equals(item.Font.Name))
            {
                return;
            }

            // Only the item's StyleInfo name changes. OriginalName keeps the load-time name, which
            // OnSaveButtonClick needs to pair the old and new names.
            item.Font.Name = dialog.NewValue;
            _isFontItemsChanged = true;
        });
    }

    private void DeleteFontStyle(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            var button = sender as Button;
            if (button!.DataContext is not FontManagerItem item)
            {
                return;
            }

            // A style still referenced in the project package is not removed from the list. A
            // message is shown and nothing is deleted.
            if (ObdenixProject.Package.IsStyleElementUsed(item.Font))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("FontManageDialog_FontCannotBeDeleted_SinceItIsStillUsed_"));
                return;
            }

            var result = MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("FontManageDialog_DoYouReallyWantToDeleteTheFont_0_", item.Font.Name));
            if (result)
            {
                FontsList!.Remove(item);

                // Reselecting keeps SelectedStyle from pointing at the removed item.
                SelectedStyle = FontsList.First();
            }
        });
    }

    private void OnAddButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            var dialog = new GeneralTextInputDialog(
                    ResourcesHelper.GetValue("FontManageDialog_CreateFont"),
                    ResourcesHelper.GetValue("FontSelectionPopup_FontName"),
                    ValidateFontName)
            {
                Owner = this
            };
            var result = dialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            if (!FontsList!.Any(f => f.Font.Name == dialog.NewValue))
            {
                var newItem = new FontManagerItem
                {
                    Font = CreateStyle(null).ToStyleInfo(dialog.NewValue),
                    IsDefaultFont = false
                };
                FontsList.Add(newItem);
                SelectedStyle = newItem;
            }
            else
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ThisNameIsAlreadyUsedByAnotherFont"));
            }
        });
    }

    private void AddNewFontButtonClick(object sender, RoutedEventArgs e)
    {
        // The async lambda runs on the UI thread, and ConfigureAwait(true) below returns there
        // after the await, so the designer and combo box can be updated directly.
        this.TryRun(async () =>
        {
            var openFileDialog = new OpenFileDialog()
            {
                InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                Title = ResourcesHelper.GetValue("_General_AddLocalResource"),
                DefaultExt = ".ttf",
                Filter = "FONT (*.ttf)|*.ttf",
                AddExtension = true,
                RestoreDirectory = true
            };
            if (openFileDialog.ShowDialog(this) == true)
            {
                // The folder is remembered before the file is validated, so even a rejected file
                // updates the starting directory.
                SettingsHelper.SaveFileDialogDirectory(Path.GetDirectoryName(openFileDialog.FileName));
                try
                {
                    // An invalid file ends the handler with no message from this code.
                    if (!MainWindow.Current.IsResourceFileValid(string.Empty, openFileDialog.FileName))
                    {
                        return;
                    }
                    var resourceRoot = MainWindow.Current.GetResourceRoot();
                    var newResource = await MainWindow.Current.AddOrUpdateResourceAsync(string.Empty, openFileDialog.FileName, resourceRoot).ConfigureAwait(true);
                    if (newResource != null)
                    {
                        // The designer reloads the current screen so it picks up the newly added
                        // resource.
                        MainWindow.Current.Designer.LoadFromModel(
                            MainWindow.Current.ViewModel.Package.Screens[MainWindow.Current.ViewModel.CurrentScreenIndex]);
                        SetNewFontSelection(newResource);
                    }
                }
                catch (IOException ioex)
                {
                    MessageBoxHelper.ShowError(this, ioex.Message);
                }
            }
        });
    }

    /// <summary>
    /// Rebuilds the font source and selects the entry whose value ends with the resource's visible
    /// name. For example, a value "x|y|MyFont" is compared by its last segment "MyFont". When
    /// nothing matches, the first entry, index 0, is selected.
    /// </summary>
    private void SetNewFontSelection(ResourceInfo? resource)
    {
        var controlFontFamilyItemsSource = new ControlInfoFontFamilyItemsSource();
        ExistingFonts = controlFontFamilyItemsSource.GetValues();

        var selectedIndex = ExistingFonts.FindIndex(x => x.Value.ToString()!.Split('|').Last() == resource!.VisibleName);
        var itemIndex = 0;

        if (selectedIndex >= 0)
        {
            itemIndex = selectedIndex;
        }

        StyleFontComboBox.SelectedIndex = itemIndex;
    }

    private void OnSaveButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            SettingsHelper.SaveBackgroundToggle(BackgroundToggle);

            var existingStyles = ObdenixProject.Package.Styles;

            // Computed before the removal loop below, because the check needs the old name still
            // present in existingStyles. Only items loaded with the dialog (those with
            // OriginalName) whose name now differs qualify.
            var renamedFontNames = FontsList.Where(item => item.OriginalName.IsNotNullOrWhiteSpace()
                        && !item.OriginalName.Equals(item.Font.Name)
                        && existingStyles.Any(style => style.Name.Equals(item.OriginalName)))
                .Select(item => new NamePair<string, string>(item.OriginalName, item.Font.Name)).ToList();

            // Runs backwards so that RemoveAt does not shift the indices still to be visited.
            // Styles whose names no longer appear in FontsList, including the old names of renamed
            // items, are removed from the package.
            for (var i = existingStyles.Count - 1; i >= 0; i--)
            {
                if (!FontsList.Any(el => el.Font.Name == existingStyles[i].Name))
                {
                    existingStyles.RemoveAt(i);
                }
            }

            foreach (var style in FontsList!)
            {
                var font = style.Font;

                // A name already in the package is updated, and any other name is created. Both
                // paths convert the StyleInfo through CreateStyle, so only the six known
                // properties reach the FontManager.
                if (existingStyles.FirstOrDefault(style => style.Name.Equals(font.Name)) != null)
                {
                    MainWindow.Current.ViewModel.FontManager.UpdateStyle(font.Name, CreateStyle(font));
                }
                else
                {
                    MainWindow.Current.ViewModel.FontManager.CreateStyle(font.Name, CreateStyle(font));
                }
            }

            // Renames run last, after the style under the new name has been created or updated.
            // References in the package are moved from the old name to the new one.
            foreach (var renamedItems in renamedFontNames)
            {
                ObdenixProject.Package.UpdateStyleReferences(renamedItems.OldName, renamedItems.NewName);
                MainWindow.Current.ViewModel.FontManager.RenameStyle(renamedItems.OldName, renamedItems.NewName);
            }

            // DialogResult is set before the event is raised, so subscribers run after the dialog
            // has been given its result.
            DialogResult = true;

            if (FontItemsChanged != null && _isFontItemsChanged)
            {
                FontItemsChanged(null, null);
            }
        });
    }

    private void OnCloseButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Clear raises a reset on FontsList, and FontsListOnCollectionChanged therefore sets
            // _isFontItemsChanged before the check below.
            FontsList!.Clear();

            DialogResult = true;

            if (FontItemsChanged != null && _isFontItemsChanged)
            {
                FontItemsChanged(null, null);
            }
        });
    }

    /// <summary>
    /// Used as the input dialogs' validator. It shows the error itself and returns false for a name
    /// any item already has. Names are compared case-sensitively, with no trimming.
    /// </summary>
    private bool ValidateFontName(string name)
    {
        if (FontsList!.Any(f => f.Font.Name == name))
        {
            MessageBoxHelper.ShowError(this,
                ResourcesHelper.GetValue("_General_ThisNameIsAlreadyUsedByAnotherFont"));
            return false;
        }

        return true;
    }

    private void ListBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Marking this preview event handled while Enter is held keeps keyboard focus from moving
        // into the list box.
        if (e.KeyboardDevice.IsKeyDown(Key.Enter))
        {
            e.Handled = true;
        }
    }
}
