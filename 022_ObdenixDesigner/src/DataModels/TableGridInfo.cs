/*
 * Describes a table grid control in the designer. It holds the grid's data source, its column JSON
 * and its appearance settings, checks them, tracks which data and style elements it references,
 * and writes itself out as XAML. Each public setter stores its value through SetProperty, and the
 * constructor fills most appearance values from PackageThemeService.TableGrid. Cloning runs in two
 * steps: CloneOverride builds a fresh instance with theme defaults, then CloneProperties copies
 * this grid's values over it. Column settings live in Columns as a JSON array of TableGridColumn,
 * which DeserializeColumns parses on demand for style lookups and renames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Links the model to its mock, its design-surface visual, its properties dialog and its
    /// editors. It also declares the DataRowLoaded and CellTapped events with their mock argument
    /// types, which GetPropertiesForGrid exposes as DataRowLoadedEvent and CellTappedEvent.
    /// </summary>
    [DebuggerDisplay("Table Grid")]
    [LocalizedDisplayName("MainWindow_TableGrid")]
    [DisplayIcon("pb_control_table_grid")]
    [AssociatedMock(typeof(TableGridMock))]
    [AssociatedVisual(typeof(TableGridItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedEvent("DataRowLoaded", typeof(DataRowLoadedRoutedEventArgsMock))]
    [AssociatedEvent("CellTapped", typeof(CellTappedEventArgsMock))]
    [PbControlEditor(typeof(TableGridInfoEditor), typeof(MultipleTableGridInfoEditor))]
    internal class TableGridInfo : ControlInfo
    {
        #region fields
        /// <summary>
        /// Stays null until Source is first assigned, because the constructor never sets it. After
        /// any assignment it holds the empty string rather than null.
        /// </summary>
        private string _source;
        /// <summary>
        /// The initializer's 0 is always replaced by the constructor, which sets MaxRows to 40.
        /// </summary>
        private int _maxRows = 0;
        private bool _showHeader = false;
        private bool _showBorder = false;
        private bool _showVerticalLines = false;
        private bool _showHorizontalLines = false;
        private bool _scrollable = false;
        private double _borderSize = 0d;
        private CornerRadius _cornerRadius;
        private string _borderBrush = null;
        private ThicknessInfo _cellPadding;
        private string _headerFont = null;
        private string _bodyFont = null;
        private string _headerBackground = null;
        private string _bodyBackground = null;
        /// <summary>
        /// Holds a JSON array of TableGridColumn. Null or whitespace means there are no column
        /// definitions, and DeserializeColumns then returns null.
        /// </summary>
        private string _columns;
        private string _activeRow;
        private string _activeCell;
        #endregion

        #region public properties
        [Display(Name = nameof(Resources._General_DataSource), GroupName = nameof(Resources._General_General), Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(ItemsSourceParametersPropertyEditor), typeof(ItemsSourceParametersPropertyEditor))]
        [DefaultDialog]
        [ControlPropertiesDialog(typeof(ControlListValuePropertyEditor))]
        public string Source
        {
            get { return _source; }
            // A null value is stored as the empty string, so only a never-assigned grid has a null
            // Source. Validate rejects both null and blank values.
            set { SetProperty(value ?? String.Empty, ref _source, nameof(Source)); }
        }

        [Display(Name = nameof(Resources._General_Columns), GroupName = nameof(Resources._General_General), Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TableGridColumnsPropertyEditor), typeof(TableGridColumnsPropertyEditor))]
        public string Columns
        {
            get { return _columns; }
            // No parsing happens here, so malformed JSON is only found later, when
            // DeserializeColumns runs from the style lookup or the rename code.
            set { SetProperty(value, ref _columns, nameof(Columns)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_MaxRows), GroupName = nameof(Resources._General_General), Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        public int MaxRows
        {
            get { return _maxRows; }
            // The setter applies no range check, and ToXaml writes whatever integer is stored.
            set { SetProperty(value, ref _maxRows, nameof(MaxRows)); }
        }

        [Display(Name = nameof(Resources._General_HeaderFont), GroupName = nameof(Resources._General_Appearance), Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingPropertyAttribute(typeof(ConditionFontEditor))]
        [CopyableStyleAttribute]
        public string HeaderFont
        {
            get { return _headerFont; }
            [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
            set { SetProperty(value, ref _headerFont, nameof(HeaderFont)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_BodyFont), GroupName = nameof(Resources._General_Appearance), Order = 1, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingPropertyAttribute(typeof(ConditionFontEditor))]
        [CopyableStyleAttribute]
        public string BodyFont
        {
            get { return _bodyFont; }
            [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
            set { SetProperty(value, ref _bodyFont, nameof(BodyFont)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_HeaderBackground), GroupName = nameof(Resources._General_Appearance), Order = 11, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingPropertyAttribute(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyleAttribute]
        public string HeaderBackground
        {
            get { return _headerBackground; }
            set { SetProperty(value, ref _headerBackground, nameof(HeaderBackground)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_BodyBackground), GroupName = nameof(Resources._General_Appearance), Order = 12, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingPropertyAttribute(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyleAttribute]
        public string BodyBackground
        {
            get { return _bodyBackground; }
            set { SetProperty(value, ref _bodyBackground, nameof(BodyBackground)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_ActiveCellColor), GroupName = nameof(Resources._General_Appearance), Order = 13, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingPropertyAttribute(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyleAttribute]
        public string ActiveCell
        {
            get { return _activeCell; }
            set { SetProperty(value, ref _activeCell, nameof(ActiveCell)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_ActiveRowColor), GroupName = nameof(Resources._General_Appearance), Order = 14, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingPropertyAttribute(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyleAttribute]
        public string ActiveRow
        {
            get { return _activeRow; }
            set { SetProperty(value, ref _activeRow, nameof(ActiveRow)); }
        }

        [Display(Name = nameof(Resources._General_BorderColor), GroupName = nameof(Resources._General_Appearance), Order = 30, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingPropertyAttribute(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyleAttribute]
        public string BorderBrush
        {
            get { return _borderBrush; }
            set { SetProperty(value, ref _borderBrush, nameof(BorderBrush)); }
        }

        [Display(Name = nameof(Resources._General_BorderSize), GroupName = nameof(Resources._General_Appearance), Order = 31, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public double BorderSize
        {
            get { return _borderSize; }
            set
            {
                // The condition accepts zero, positive values and NaN, and it comes with a factory
                // for ArgumentOutOfRangeException for any value it rejects. So 2.5 and NaN pass
                // the check, and -1 fails it.
                SetProperty(value, ref _borderSize, nameof(BorderSize), value >= 0d || double.IsNaN(value), () => new ArgumentOutOfRangeException("value"));
            }
        }

        [Display(Name = nameof(Resources._General_CornerRadius), GroupName = nameof(Resources._General_Appearance), Order = 31, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingPropertyAttribute(typeof(ConditionCornerRadiusEditor))]
        [CopyableStyleAttribute]
        public CornerRadius CornerRadius
        {
            get { return _cornerRadius; }
            // The constructor builds this from one theme number, so a new grid gets four equal
            // corners.
            set { SetProperty(value, ref _cornerRadius, nameof(CornerRadius)); }
        }

        [Display(Name = nameof(Resources._General_CellPadding), GroupName = nameof(Resources._General_Appearance), Order = 45, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(ThicknessInfoPropertyEditor), typeof(ThicknessInfoPropertyEditor))]
        [CopyableStyleAttribute]
        public ThicknessInfo CellPadding
        {
            get { return _cellPadding; }
            set { SetProperty(value, ref _cellPadding, nameof(CellPadding)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_ShowHeader), GroupName = nameof(Resources._General_Appearance), Order = 46, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyleAttribute]
        public bool ShowHeader
        {
            get { return _showHeader; }
            set { SetProperty(value, ref _showHeader, nameof(ShowHeader)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_ShowBorder), GroupName = nameof(Resources._General_Appearance), Order = 47, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyleAttribute]
        public bool ShowBorder
        {
            get { return _showBorder; }
            set { SetProperty(value, ref _showBorder, nameof(ShowBorder)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_ShowHorizontalLines), GroupName = nameof(Resources._General_Appearance), Order = 48, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyleAttribute]
        public bool ShowHorizontalLines
        {
            get { return _showHorizontalLines; }
            set { SetProperty(value, ref _showHorizontalLines, nameof(ShowHorizontalLines)); }
        }

        [Display(Name = nameof(Resources.TableGridInfo_ShowVerticalLines), GroupName = nameof(Resources._General_Appearance), Order = 49, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyleAttribute]
        public bool ShowVerticalLines
        {
            get { return _showVerticalLines; }
            set { SetProperty(value, ref _showVerticalLines, nameof(ShowVerticalLines)); }
        }

        [Display(Name = nameof(Resources._General_Scrollable), GroupName = nameof(Resources._General_Layout), Order = 4, ResourceType = typeof(Resources))]
        [Category("Lay")]
        public bool Scrollable
        {
            get { return _scrollable; }
            set { SetProperty(value, ref _scrollable, nameof(Scrollable)); }
        }

        [JsonIgnore]
        public bool IgnoreColumns { get; set; }
        #endregion
        #region ctor
        public TableGridInfo()
        {
            // Sets a fixed default size and margin first, then appearance values from the table
            // grid theme. Source and Columns are left unset, so a fresh grid fails Validate until
            // a data source is chosen.
            Width = 800d;
            Height = 600d;
            Margin = new ThicknessInfo(10d, 10d);

            ShowHeader = PackageThemeService.TableGrid.ShowHeader;
            ShowBorder = PackageThemeService.TableGrid.ShowBorder;
            ShowHorizontalLines = PackageThemeService.TableGrid.ShowHorizontalLines;
            ShowVerticalLines = PackageThemeService.TableGrid.ShowVerticalLines;
            BorderSize = PackageThemeService.TableGrid.BorderSize;
            // The theme gives a single number, which this constructor turns into a uniform radius
            // for all four corners.
            CornerRadius = new CornerRadius(PackageThemeService.TableGrid.CornerRadius);
            HeaderFont = PackageThemeService.TableGrid.HeaderFont;
            BodyFont = PackageThemeService.TableGrid.BodyFont;
            Scrollable = false;
            // Overrides the field's 0, so every new grid, including each clone before its values
            // are copied, starts at 40 rows.
            MaxRows = 40;
            HeaderBackground = PackageThemeService.TableGrid.HeaderBackground;
            BodyBackground = PackageThemeService.TableGrid.BodyBackground;
            Background = PackageThemeService.TableGrid.BackgroundColor;
            ActiveCell = PackageThemeService.TableGrid.ActiveCellColor;
            ActiveRow = PackageThemeService.TableGrid.ActiveRowColor;
            BorderBrush = PackageThemeService.TableGrid.BorderColor;
            // Padding and Background are members of the base class. They are set here so the
            // grid's own theme colour and an empty padding replace whatever the base defaults are.
            Padding = new PaddingInfo();
            CellPadding = new ThicknessInfo(10d, 10d, 10d, 10d);
        }
        #endregion

        #region public methods
        protected override object CloneOverride()
        {
            // Returns a bare instance, which still runs the constructor's theme defaults.
            // CloneProperties then overwrites those defaults with this grid's values.
            return new TableGridInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Copies every grid-specific property onto the clone, then hands the clone to the base
            // class for the shared properties. Background and Padding are not listed here, so any
            // copying of them is left to the base class. IgnoreColumns is not copied, so a clone
            // starts with it false.
            return base.CloneProperties(clone.As<TableGridInfo>(c =>
            {
                c.Source = Source;
                c.ShowHeader = ShowHeader;
                c.ShowBorder = ShowBorder;
                c.ShowVerticalLines = ShowVerticalLines;
                c.ShowHorizontalLines = ShowHorizontalLines;
                // This goes through the BorderSize setter, so the clone gets the same check on the
                // value as a direct assignment.
                c.BorderSize = BorderSize;
                c.CornerRadius = CornerRadius; 
                c.BorderBrush = BorderBrush;
                c.CellPadding = CellPadding;
                c.HeaderBackground = HeaderBackground;
                c.HeaderFont = HeaderFont;
                c.BodyFont = BodyFont;
                c.Scrollable = Scrollable;
                c.Columns = Columns;
                c.MaxRows = MaxRows;
                c.BodyBackground = BodyBackground;
                c.ActiveCell = ActiveCell;
                c.ActiveRow = ActiveRow;
            }));
        }

        /// <summary>
        /// Adds one error for each failed rule after the base checks: a blank Source, a negative
        /// BorderSize and a blank BorderBrush. All three can fire together.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (Source.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.TableGridInfo_SourcePropertyMustBeDefinedForTableGrid_)));
            }

            // NaN passes this test because NaN < 0 is false. The setter accepts NaN as well, so a
            // NaN border size is never reported here.
            if (BorderSize < 0d)
            {
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.TableGridInfo_BorderSizePropertyMustNotBeNegative_)));
            }

            // A null brush is reported here as well, because the constructor copies the theme's
            // BorderColor as it is, with no check.
            if(BorderBrush.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.TableGridInfo_BorderBrushPropertyIsNotValid_)));
            }
        }

        /// <summary>
        /// Starts from the base list and appends this grid's property names. The list also names
        /// base-class members (Title, Subtitle, ShadowDepth, Background, Padding) and the two event
        /// properties declared by the class attributes.
        /// </summary>
        public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
        {
            var properties = base.GetPropertiesForGrid(isDragging);
            properties.Add(nameof(Source));
            properties.Add(nameof(MaxRows));
            properties.Add(nameof(ShowHeader));
            properties.Add(nameof(ShowBorder));
            properties.Add(nameof(ShowVerticalLines));
            properties.Add(nameof(ShowHorizontalLines));
            properties.Add(nameof(BorderSize));
            properties.Add(nameof(CornerRadius));
            properties.Add(nameof(BorderBrush));
            properties.Add(nameof(CellPadding));
            properties.Add(nameof(HeaderBackground));
            properties.Add(nameof(HeaderFont));
            properties.Add(nameof(BodyFont));
            properties.Add(nameof(Columns));
            properties.Add(nameof(ActiveRow));
            properties.Add(nameof(ActiveCell));
            properties.Add(nameof(Scrollable));
            properties.Add(nameof(Title));
            properties.Add(nameof(Subtitle));
            properties.Add(nameof(ShadowDepth));
            properties.Add(nameof(Background));
            properties.Add(nameof(BodyBackground));
            properties.Add(nameof(Padding));
            properties.Add(nameof(DataRowLoadedEvent));
            properties.Add(nameof(CellTappedEvent));
            return properties;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // A null element is passed on as a null name. The helper searches the Source binding
            // text, not Columns, so data references made only inside column definitions are not
            // detected here.
            return BindingHelper.ContainsElementName(Source, element?.Name, this);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // Uses case-sensitive string equality against the style name. For example, a style
            // "Bold" matches HeaderFont "Bold" but not "bold".
            if ((HeaderFont?.Equals(style.Name) ?? false) || (BodyFont?.Equals(style.Name) ?? false))
            {
                return true;
            }

            if (BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting))
            {
                return true;
            }

            // Parses the column JSON on every call. A blank Columns gives null, and the
            // null-conditional chain then yields false, not an error.
            var list = DeserializeColumns();
            return list?.Exists(c => c.Font?.Equals(style.Name) ?? false) ?? false;
        }

        public override void UpdateStyleReferences(string oldName, string newName)
        {
            // Renames in the same three places that IsStyleElementUsed checks: the base-class
            // references, the two grid fonts, and each column's Font.
            base.UpdateStyleReferences(oldName, newName);
            HeaderFont = BindingHelper.UpdateStyleName(HeaderFont, oldName, newName);
            BodyFont = BindingHelper.UpdateStyleName(BodyFont, oldName, newName);

            var list = DeserializeColumns();
            if (list != null)
            {
                var neededChange = false;
                foreach (var column in list)
                {
                    // Uses an ordinal comparison, the same case-sensitive match as
                    // IsStyleElementUsed, so both methods agree on which columns refer to a style.
                    if (string.Equals(column.Font, oldName, StringComparison.Ordinal))
                    {
                        column.Font = newName;
                        neededChange = true;
                    }
                }

                // Columns is re-serialized only when at least one column font changed. Otherwise
                // it keeps its exact original text and is not assigned again.
                if (neededChange)
                {
                    Columns = Newtonsoft.Json.JsonConvert.SerializeObject(list);
                }
            }
        }

        private List<TableGridColumn> DeserializeColumns()
        {
            // Returns null for null, empty or whitespace text, so callers must check for null.
            // Non-blank text goes straight to Json.NET with no error handling here.
            return string.IsNullOrWhiteSpace(Columns)
                ? null
                : Newtonsoft.Json.JsonConvert.DeserializeObject<List<TableGridColumn>>(Columns);
        }

        public override System.Collections.Generic.IList<string> GetDataElementReferences()
        {
            // Takes references from the Source binding only. This matches IsDataElementUsed, so
            // the two methods report the same data elements.
            return BindingHelper.GetDataElementReferences(Source, this);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Passes the property name instead of its value, so the helper updates the Source
            // property on this instance by name.
            BindingHelper.UpdateElementName(nameof(Source), oldName, newName, this);
        }

        /// <summary>
        /// Writes the grid as a controls:ObdenixTableGrid element. The order matters because XML
        /// attributes must all be written before any child element. The plain attributes come
        /// first, then the shared markup from ToXaml(writer, ScriptBinder), and only then the
        /// Source property element for query lists.
        /// </summary>
        public override void ToXaml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixTableGrid");
            // Base attributes go first, while the element is still open for attributes.
            base.ToXaml(writer);
            bool isQueryList = false;
            Dictionary<string, object> parameters = null;
            PackageInfo package = ObjectContext.Get<PackageInfo>();
            // If Source does not parse into a binding, no grid-specific attributes are written at
            // all. Only the base attributes and the shared markup go out.
            DesignerBinding binding = DesignerBinding.Parse(Source, false);
            if (binding != null)
            {
                // The lookup uses the binding's element name in the current package's data
                // elements. The cast gives null for elements that are not lists, and such elements
                // then produce neither a Source attribute nor a query-list child.
                ListElementInfo listElement = package.Data.Elements[binding.ElementName] as ListElementInfo;
                // A list with no columns is treated the same as a non-list: nothing is bound. The
                // display attributes below are still written.
                if (listElement != null && listElement.Columns != null && listElement.Columns.Count > 0)
                {
                    bool isNewTemplate = ObjectContext.Get<bool>(ObjectContextID.TemplateDesignerCreate, false);
                    // IsQueryAndHasParameters is always evaluated first, so its out value is
                    // assigned before the new-template test. The new-template test lets a query
                    // list without parameters still take the property-element path while a
                    // template is being created.
                    if (XamlHelper.IsQueryAndHasParameters(binding, out parameters) || (isNewTemplate && listElement is QueryListElementInfo))
                    {
                        isQueryList = true;
                    }
                    else
                    {
                        // Plain lists bind directly through an attribute that names the list
                        // element.
                        writer.WriteAttributeString("Source", "{{Binding {0}}}".ReplaceWith(binding.ElementName));
                    }
                }
                // Booleans are written in .NET's "True"/"False" form, and CellPadding and
                // CornerRadius through their own ToString.
                writer.WriteAttributeString("ShowHeader", ShowHeader.ToString());
                writer.WriteAttributeString("ShowBorder", ShowBorder.ToString());
                writer.WriteAttributeString("ShowVerticalLines", ShowVerticalLines.ToString());
                writer.WriteAttributeString("ShowHorizontalLines", ShowHorizontalLines.ToString());
                writer.WriteAttributeString("Scrollable", Scrollable.ToString());
                writer.WriteAttributeString("CellPadding", CellPadding.ToString());
                writer.WriteAttributeString("MaxRows", MaxRows.ToString());
                // Each optional colour or font is written only when non-null, so an unset value is
                // left out rather than written as an empty attribute.
                if (ActiveCell != null)
                {
                    writer.WriteAttributeString("ActiveCell", ActiveCell);
                }

                if (ActiveRow != null)
                {
                    writer.WriteAttributeString("ActiveRow", ActiveRow);
                }

                if (Columns != null && !IgnoreColumns)
                {
                    writer.WriteAttributeString("ColumnsDefinition", Columns);
                }

                // Zero is written and NaN is skipped, because NaN >= 0 is false. The invariant
                // culture keeps the decimal point fixed, so 1.5 is written as "1.5" even where the
                // current culture would format it as "1,5".
                if (BorderSize >= 0)
                {
                    writer.WriteAttributeString("BorderSize", BorderSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                writer.WriteAttributeString("CornerRadius", CornerRadius.ToString());

                if (BorderBrush != null)
                {
                    writer.WriteAttributeString("BorderBrush", BorderBrush);
                }

                if (HeaderBackground != null)
                {
                    writer.WriteAttributeString("HeaderBackground", HeaderBackground);
                }

                if (BodyBackground != null)
                {
                    writer.WriteAttributeString("BodyBackground", BodyBackground);
                }

                if (BodyFont != null)
                {
                    writer.WriteAttributeString("BodyFont", BodyFont);
                }

                if (HeaderFont != null)
                {
                    writer.WriteAttributeString("HeaderFont", HeaderFont);
                }
            }
            // The cast picks the overload that takes a ScriptBinder, so this call is not the
            // parameterless override being defined here.
            this.ToXaml(writer, (ScriptBinder)null);

            // This must follow every attribute write, since it opens a child element named
            // controls:ObdenixTableGrid.Source. The binding and parameters were captured by the
            // earlier IsQueryAndHasParameters call; in the new-template case, parameters may still
            // be null here.
            if (isQueryList)
            {
                XamlHelper.WriteBindingForQueryListWithParameters(writer, "controls:ObdenixTableGrid.Source", binding, parameters);
            }

            // Closes the controls:ObdenixTableGrid element opened at the start, after any
            // query-list Source child.
            WriteEndElement(writer);
        }

        #endregion
    }
}
