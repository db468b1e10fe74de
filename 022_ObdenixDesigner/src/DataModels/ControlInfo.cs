using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Utility;
using Obdenix.Designer.Utility.ProjectColorsConverters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{

    /// <summary>
    /// Controlinformationen
    /// </summary>
    [CategoryOrder("Gen", 0), CategoryOrder("App", 1), CategoryOrder("Lay", 2)]
    public abstract class ControlInfo : DesignPropertyInfo
    {
        #region Members 

        /// <summary>
        /// Name des Controls
        /// </summary>
        private string _name;

        /// <summary>
        /// Script Namede Feld anzeigen
        /// </summary>
        private bool _showScriptNameField;

        /// <summary>
        /// Sichtbar
        /// </summary>
        private bool _visibility;


        /// <summary>
        /// Fixiert
        /// </summary>
        private bool _fixed;


        /// <summary>
        /// Ebene 
        /// </summary>
        private uint _layer;

        /// <summary>
        /// Breite
        /// </summary>
        private double _width;

        /// <summary>
        /// Höhe
        /// </summary>
        private double _height;

        /// <summary>
        /// Oben
        /// </summary>
        private double _top;

        /// <summary>
        /// Links
        /// </summary>
        private double _left;

        /// <summary>
        /// Rand
        /// </summary>
        private ThicknessInfo _margin;

        /// <summary>
        /// Hintergrund Farbe
        /// </summary>
        private string _background;

        /// <summary>
        /// ID
        /// </summary>
        private string _id;

        /// <summary>
        /// Ereignisse
        /// </summary>
        private EventScriptInfoCollection<ControlEventScriptInfo> _events;

        /// <summary>
        /// Animationsinformation
        /// </summary>
        private string _animation;

        /// <summary>
        /// Wiederholungsanzahl bei der Animation
        /// </summary>
        private CustomAnimationLoopTypes _animationLoopType;

        /// <summary>
        /// Conditional Formatting
        /// </summary>
        private string _conditionalFormatting;

        /// <summary>
        /// Title
        /// </summary>
        private string _title;

        /// <summary>
        /// Subtitle
        /// </summary>
        private string _subTitle;

        /// <summary>
        /// Depth of shadow border around.
        /// </summary>
        private int _shadowDepth;

        /// <summary>
        /// Group number
        /// </summary>
        private int _groupNumber;

        /// <summary> 
        /// Padding
        /// </summary>
        private PaddingInfo _padding;

        /// <summary>
        /// Info to the package.
        /// </summary>
        private PackageExplorerItemInfo _packageExplorerItemInfo;

        /// <summary>
        /// Source-control Id for copied Controls. 
        /// </summary>
        private string _sourceControlId;

        #endregion

        #region Properties
        /// <summary>
        /// Ereignisse
        /// </summary>
        public EventScriptInfoCollection<ControlEventScriptInfo> Events
        {
            get => this._events;
            set => SetProperty(value, ref _events, nameof(Events), true);
        }

        /// <summary>
        /// ID
        /// </summary>
        [ShowInGrid(false)]
        public string ID
        {
            get => _id;
            // A null value is replaced by a new GUID in "N" format, which is 32 hex digits without
            // dashes. So ID is never null once it has been set.
            set => SetProperty(value ?? Guid.NewGuid().ToString("N"), ref _id, nameof(ID));
        }



        /// <summary>
        /// Name des Controls
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_ControlName), GroupName = nameof(Resources._General_General), Order = 0, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [ShowInGrid(false)]
        public string Name
        {
            get => _name;
            set
            {
                // Any non-empty name switches IsUsedInScript on. Clearing the name does not switch
                // it off again.
                SetProperty(value, ref _name, nameof(Name));
                if (_name.IsNotNullOrEmpty())
                {
                    IsUsedInScript = true;
                }
            }
        }


        /// <summary>
        /// Script Namede Feld anzeigen
        /// </summary>
        [JsonIgnore]
        [Category("Gen")]
        [ShowInGrid(false)]
        public bool IsUsedInScript
        {
            get => _showScriptNameField;
            set => SetProperty(value, ref _showScriptNameField, nameof(IsUsedInScript));
        }

        /// <summary>
        /// Title
        /// </summary>
        [Display(Name = nameof(Resources._General_Title), GroupName = nameof(Resources._General_General), Order = 1, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TitleTextPropertyEditorEditor), typeof(TitleTextPropertyEditorEditor))]
        [ConditionalFormattingProperty(null, null)]
        [ControlPropertiesDialogAttribute(typeof(ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        [ShowInGrid(false)]
        public string Title
        {
            get => _title;
            set => SetProperty(value, ref _title, nameof(Title));
        }

        /// <summary>
        /// Subtitle
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_Subtitle), GroupName = nameof(Resources._General_General), Order = 2, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(SubtitleFontPropertyEditorEditor), typeof(SubtitleFontPropertyEditorEditor))]
        [ConditionalFormattingProperty(null, null)]
        [ControlPropertiesDialogAttribute(typeof(ControlSingleValuePropertyEditor))]
        [ShowInGrid(false)]
        public string Subtitle
        {
            get => _subTitle;
            set => SetProperty(value, ref _subTitle, nameof(Subtitle));
        }

        /// <summary>
        /// PackageExplorerItemInfo
        /// </summary>
        public PackageExplorerItemInfo PackageExplorerItemInfo
        {
            get { return _packageExplorerItemInfo; }
            set { SetProperty(value, ref _packageExplorerItemInfo, nameof(PackageExplorerItemInfo)); }
        }

        /// <summary>
        /// Tapped-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_TappedEvent), GroupName = nameof(Resources._General_General), Order = 9, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo TappedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "Tapped");
            // Assigning null does not remove the event. It stores an empty-script entry under the
            // same name. If Events is null, the assignment does nothing.
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("Tapped"));
        }

        /// <summary>
        /// Checked-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_CheckedEvent), GroupName = nameof(Resources._General_General), Order = 10, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo CheckedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "Checked");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("Checked"));
        }

        /// <summary>
        /// Unchecked-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_UncheckedEvent), GroupName = nameof(Resources._General_General), Order = 11, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo UncheckedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "Unchecked");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("Unchecked"));
        }

        /// <summary>
        /// Toggled-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_ToggledEvent), GroupName = nameof(Resources._General_General), Order = 12, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo ToggledEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "Toggled");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("Toggled"));
        }

        /// <summary>
        /// RightTapped-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_RightTappedEvent), GroupName = nameof(Resources._General_General), Order = 13, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo RightTappedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "RightTapped");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("RightTapped"));
        }

        /// <summary>
        /// CellTapped-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_CellTappedEvent), GroupName = nameof(Resources._General_General), Order = 14, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo CellTappedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "CellTapped");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("CellTapped"));
        }

        /// <summary>
        /// TextChanged-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_TextChangedEvent), GroupName = nameof(Resources._General_General), Order = 15, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo TextChangedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "TextChanged");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("TextChanged"));
        }

        /// <summary>
        /// ValueChanged-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_ValueChangedEvent), GroupName = nameof(Resources._General_General), Order = 16, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo ValueChangedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "ValueChanged");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("ValueChanged"));
        }

        /// <summary>
        /// TileChanged-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_TileChangedEvent), GroupName = nameof(Resources._General_General), Order = 17, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo TileChangedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "TileChanged");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("TileChanged"));
        }

        /// <summary>
        /// SelectionChanged-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_SelectionChangedEvent), GroupName = nameof(Resources._General_General), Order = 18, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo SelectionChangedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "SelectionChanged");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("SelectionChanged"));
        }

        /// <summary>
        /// DataRowLoaded-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_DataRowLoadedEvent), GroupName = nameof(Resources._General_General), Order = 19, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo DataRowLoadedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "DataRowLoaded");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("DataRowLoaded"));
        }
        /// <summary>
        /// DateChanged-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_DateChangedEvent), GroupName = nameof(Resources._General_General), Order = 20, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo DateChangedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "DateChanged");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("DateChanged"));
        }

        /// <summary>
        /// TimeChanged-Ereignis
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_TimeChangedEvent), GroupName = nameof(Resources._General_General), Order = 21, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo TimeChangedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "TimeChanged");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("TimeChanged"));
        }

        /// <summary>
        /// Ereignis ElementDropped
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_ElementDroppedEvent), GroupName = nameof(Resources._General_General), Order = 22, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo ElementDroppedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "ElementDropped");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("ElementDropped"));
        }

        /// <summary>
        /// Ereignis AppointmentTapped
        /// </summary>
        [Display(Name = nameof(Resources.SchedulerInfo_AppointmentTappedEvent), GroupName = nameof(Resources._General_General), Order = 23, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo AppointmentTappedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "AppointmentTapped");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("AppointmentTapped"));
        }

        /// <summary>
        /// Ereignis EmptySpaceTapped
        /// </summary>
        [Display(Name = nameof(Resources.SchedulerInfo_EmptySpaceTappedEvent), GroupName = nameof(Resources._General_General), Order = 24, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [System.ComponentModel.Editor(typeof(ScriptPropertyEditor), typeof(ScriptPropertyEditor))]
        [JsonIgnore]
        public ControlEventScriptInfo EmptySpaceTappedEvent
        {
            get => Events?.FirstOrDefault(d => d.Name == "EmptySpaceTapped");
            set => Events?.AddOrUpdate(value ?? SetEmptyEventInfo("EmptySpaceTapped"));
        }

        /// <summary>
        /// Hintergrundfarbe
        /// </summary>
        [Display(Name = nameof(Resources._General_BackgroundColor), GroupName = nameof(Resources._General_Appearance), Order = 15, ResourceType = typeof(Resources))]
        [Category("App")]
        [System.ComponentModel.Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor), null)]
        [ProjectColor(null, null)]
        [CopyableStyle]
        public virtual string Background
        {
            get => _background;
            // Null is stored as an empty string. The XAML writers skip an empty background.
            set => SetProperty(value ?? string.Empty, ref _background, nameof(Background));
        }

        /// <summary>
        /// ShadowDept of ShadowFrame-Border.
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_ShadowDepth), GroupName = nameof(Resources._General_Appearance), Order = 33, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty(typeof(ConditionShadowDepthEditor), null)]
        [ShowInGrid(false)]
        [CopyableStyle]
        public int ShadowDepth
        {
            get => _shadowDepth;
            // Values outside 0 to 10 make SetProperty raise the ArgumentOutOfRangeException built
            // by the factory.
            set => SetProperty(value, ref _shadowDepth, nameof(ShadowDepth),
                value >= 0 && value <= 10 || double.IsNaN(value),
                () => new ArgumentOutOfRangeException(nameof(value)));
        }


        /// <summary>
        /// Animation
        /// </summary>
        [Display(Name = nameof(Resources._General_Animation), GroupName = nameof(Resources._General_Appearance), Order = 60, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty(typeof(ConditionAnimationPropertyEditor), null)]
        [CopyableStyle]
        public string Animation
        {
            get => _animation;
            // Null is stored as an empty string. Validate later replaces an empty value with
            // "Default".
            set => SetProperty(value ?? string.Empty, ref _animation, nameof(Animation));
        }

        /// <summary>
        /// Wiederholungsanzahl bei der Animation
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_AnimationLoopCount), GroupName = nameof(Resources._General_Appearance), Order = 61, ResourceType = typeof(Resources))]
        [Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<CustomAnimationLoopTypes>))]
        [ConditionalFormattingProperty(typeof(ConditionEnumEditor), null)]
        [CopyableStyle]
        public CustomAnimationLoopTypes AnimationLoopType
        {
            get => _animationLoopType;
            set => SetProperty(value, ref _animationLoopType, nameof(AnimationLoopType));
        }

        /// <summary>
        /// Conditional Formatting
        /// </summary>
        [Display(Name = nameof(Resources._General_ConditionalFormatting), GroupName = nameof(Resources._General_Appearance), Order = 58, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(ConditionalFormattingPropertyEditor), typeof(ConditionalFormattingPropertyEditor))]
        [ShowInGrid(false)]
        [ProjectColor(typeof(ConditionalFormattingColorsConvertor), null)]
        public string ConditionalFormatting
        {
            get => _conditionalFormatting;
            // Null is stored as an empty string, so WriteConditionalFormattingAttribute writes
            // nothing.
            set => SetProperty(value ?? string.Empty, ref _conditionalFormatting, nameof(ConditionalFormatting));
        }

        /// <summary>
        /// Breite
        /// </summary>
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [Display(Name = nameof(Resources._General_Width), GroupName = nameof(Resources._General_Layout), Order = 0, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(null, null)]
        [ShowInGrid(false)]
        public double Width
        {
            get => _width;
            // NaN is allowed and means no fixed width. ToXaml then omits the Width attribute.
            // Negative values raise ArgumentOutOfRangeException.
            set => SetProperty(value, ref _width, nameof(Width),
                value >= 0 || double.IsNaN(value),
                () => new ArgumentOutOfRangeException(nameof(value)));
        }

        /// <summary>
        /// Höhe
        /// </summary>
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [Display(Name = nameof(Resources._General_Height), GroupName = nameof(Resources._General_Layout), Order = 1, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(null, null)]
        [ShowInGrid(false)]
        public double Height
        {
            get => _height;
            // Same rule as Width: NaN means unset, and negative values throw.
            set => SetProperty(value, ref _height, nameof(Height),
                value >= 0 || double.IsNaN(value),
                () => new ArgumentOutOfRangeException(nameof(value)));
        }

        /// <summary>
        /// Oberer Rand
        /// </summary>
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [Display(Name = nameof(Resources._General_Top), GroupName = nameof(Resources._General_Layout), Order = 2, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(null, null)]
        [ShowInGrid(false)]
        public double Top
        {
            get => _top;
            set
            {
                // Top is only stored through Margin. While Margin is null, the assigned value has
                // no effect.
                if (Margin != null)
                {
                    Margin = new ThicknessInfo(Margin.Left, value);
                }
            }
        }

        /// <summary>
        /// Linker Rand
        /// </summary>
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [Display(Name = nameof(Resources._General_Left), GroupName = nameof(Resources._General_Layout), Order = 3, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(null, null)]
        [ShowInGrid(false)]
        public double Left
        {
            get => _left;
            set
            {
                // Same rule as Top: the value takes effect only by replacing Margin, which then
                // updates _left.
                if (Margin != null)
                {
                    Margin = new ThicknessInfo(value, Margin.Top);
                }
            }
        }

        /// <summary>
        /// Padding
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_Padding), GroupName = nameof(Resources._General_Layout), Order = 4, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ShowInGrid(false)]
        [CopyableStyle]
        public PaddingInfo Padding
        {
            get => _padding;
            set
            {
                // The first assignment adopts the given instance. Later assignments copy the four
                // values into that instance, so anything holding the PaddingInfo keeps seeing
                // current values. Assigning null after that resets all four sides to 0.
                if (_padding == null)
                {
                    _padding = value;
                    return;
                }

                _padding.Left = value?.Left ?? 0;
                _padding.Top = value?.Top ?? 0;
                _padding.Right = value?.Right ?? 0;
                _padding.Bottom = value?.Bottom ?? 0;
            }
        }


        /// <summary>
        /// Sichtbar
        /// </summary>
        [Display(Name = nameof(Resources._General_IsVisible), GroupName = nameof(Resources._General_Layout), Order = 9, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(null, null)]
        [ShowInGrid(false)]
        [Editor(typeof(GroupVisibilityPropertyEditor), typeof(GroupVisibilityPropertyEditor))]
        [EditorParameter("IsVisibilityLocked")]
        [CopyableStyle]
        public bool Visibility
        {
            get => _visibility;
            set => SetProperty(value, ref _visibility, nameof(Visibility));
        }

        /// <summary>
        /// Fixiert
        /// </summary>
        [Display(Name = nameof(Resources.Controllnfo_Locked), GroupName = nameof(Resources._General_Layout), Order = 10, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ShowInGrid(false)]
        [Editor(typeof(GroupVisibilityPropertyEditor), typeof(GroupVisibilityPropertyEditor))]
        [EditorParameter("IsFixedLocked")]
        [CopyableStyle]
        public bool Fixed
        {
            get => _fixed;
            set => SetProperty(value, ref _fixed, nameof(Fixed));
        }



        /// <summary>
        /// IsFixedLocked
        /// </summary>
        [JsonIgnore]
        public bool IsFixedLocked { get; set; }


        /// <summary>
        /// IsVisibilityLocked
        /// </summary>
        [JsonIgnore]
        public bool IsVisibilityLocked { get; set; }

        /// <summary>
        /// Ebene
        /// </summary>
        [ShowInGrid(false)]
        public uint Layer
        {
            get => _layer;
            set => SetProperty(value, ref _layer, nameof(Layer));
        }

        /// <summary>
        /// Rand
        /// </summary>
        [ShowInGrid(false)]
        public ThicknessInfo Margin
        {
            get => _margin;
            set
            {
                // Top and Left are kept as mirrors of Margin. They are updated and notified before
                // Margin itself, so a handler of the Margin change reads matching values. A null
                // Margin leaves them unchanged.
                if (value != null)
                {
                    SetProperty(value.Top, ref _top, nameof(Top));
                    SetProperty(value.Left, ref _left, nameof(Left));
                }
                SetProperty(value, ref _margin, nameof(Margin), true);
            }
        }

        /// <summary>
        /// Group
        /// </summary>
        [Browsable(false)]
        [ShowInGrid(false)]
        public int GroupNumber
        {
            get => _groupNumber;
            set => SetProperty(value, ref _groupNumber, nameof(GroupNumber));
        }


        /// <summary>
        /// Source-control Id for copied Controls. 
        /// </summary>
        [Browsable(false)]
        [ShowInGrid(false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SourceControlId
        {
            get => _sourceControlId;
            set => SetProperty(value, ref _sourceControlId, nameof(SourceControlId));
        }

        [Browsable(false)]
        [ShowInGrid(false)]
        public string ControlTypeName => GetType().Name;
        #endregion Properties

        #region Método(s)

        /// <summary>
        /// Erzeugt ein Mock-Script EventScriptInfo für ein leeres Event
        /// </summary>
        /// <param name="eventName"></param>
        /// <returns></returns>
        private ControlEventScriptInfo SetEmptyEventInfo(string eventName)
        {
            // Looks up the attribute for this event name, including inherited attributes. With no
            // matching attribute, ParameterType ends up null. Every "Mock" in the type name is
            // removed; for example, a mock type named MockTapArgs yields "TapArgs".
            string mockType = GetType().GetCustomAttributes(typeof(AssociatedEventAttribute), true).Cast<AssociatedEventAttribute>()
                .FirstOrDefault(a => a.Name == eventName)
                ?.MockType?.Name?.Replace("Mock", string.Empty);

            // The script is set to an empty string rather than null, so the Script.IsNullOrEmpty
            // filter in ToXaml treats the entry as unscripted.
            return new ControlEventScriptInfo { Script = string.Empty, Name = eventName, ParameterType = mockType };
        }

        /// <summary>
        /// ControlInfo
        /// </summary>
        protected ControlInfo() : base()
        {
            // These property setters run in the constructor, so their checks and normalisations
            // also apply to the defaults.
            ShadowDepth = 0;
            GroupNumber = 0;
            Visibility = true;
            // ThicknessInfo.NaN marks a position that was never set. ToXaml then leaves out the
            // Margin attribute.
            Margin = ThicknessInfo.NaN;
            Events = new EventScriptInfoCollection<ControlEventScriptInfo>();
            // Transparent prints as "#00FFFFFF". ToXamlSpecialShadowFrameBackground checks for
            // this exact string to treat the background as unset.
            Background = Brushes.Transparent.Color.ToString();
            ID = Guid.NewGuid().ToString("N");
            Animation = "None";
            AnimationLoopType = CustomAnimationLoopTypes.RunOnce;
            PackageExplorerItemInfo = new PackageExplorerItemInfo();

            // Only these attribute entries get events. The true flag includes attributes declared
            // on base classes.
            var events = GetType().GetCustomAttributes(typeof(AssociatedEventAttribute), true).Cast<AssociatedEventAttribute>();
            foreach (var associatedEventAttribute in events)
            {
                Events.Add(new ControlEventScriptInfo
                {
                    Name = associatedEventAttribute.Name,
                    ParameterType = associatedEventAttribute.MockType.Name.Replace("Mock", string.Empty)
                });
            }

            // Marks the freshly built defaults as unchanged, so that a new control does not start
            // out as modified.
            this.SetUnchanged();
        }

        /// <summary>
        /// Controldaten kopieren
        /// </summary>
        /// <param name="clone">Quelle</param>
        protected override object CloneProperties(object clone)
        {
            // ID is not copied, so the copy keeps the new GUID from its own constructor.
            // SourceControlId is copied as it stands.
            return base.CloneProperties(clone.As<ControlInfo>(c =>
            {
                c.Name = Name;
                c.Visibility = Visibility;
                c.Fixed = Fixed;
                c.Layer = Layer;
                c.Width = Width;
                c.Height = Height;
                // The Margin instance is assigned, not duplicated, so the copy refers to the same
                // ThicknessInfo.
                c.Margin = Margin;
                c.Background = Background;
                // Events is cloned so that editing scripts on the copy leaves the source
                // untouched.
                c.Events = Events?.Clone() as EventScriptInfoCollection<ControlEventScriptInfo>;
                c.Animation = Animation;
                c.AnimationLoopType = AnimationLoopType;
                c.Title = Title;
                c.Subtitle = Subtitle;
                c.ShadowDepth = ShadowDepth;
                c.GroupNumber = GroupNumber;
                // If the copy has no padding yet, it adopts this same PaddingInfo instance.
                // Otherwise the values are copied into its own instance.
                c.Padding = Padding;
                c.ConditionalFormatting = ConditionalFormatting;
                c.PackageExplorerItemInfo = PackageExplorerItemInfo?.Clone() as PackageExplorerItemInfo;
                c.SourceControlId = SourceControlId;
            }));
        }

        /// <summary>
        /// Control-Informationen prüfen
        /// </summary>
        /// <param name="messages">Fehlermeldungen</param>
        public override void Validate(ValidationResultCollection messages)
        {
            // Reserved names are rejected regardless of the other name rules. The message shows
            // the type name, not the name that was entered.
            if (ControlHelper.ReservedControlNames.Contains(Name))
            {
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.Controllnfo_TheElementName_0_IsNotAllowedBecauseItIsAReservedName_), GetType().Name));
            }

            // An empty name is allowed. Only a non-empty name has to pass IsValidName.
            if (!Name.IsNullOrEmpty() && !Name.IsValidName())
            {
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.Controllnfo_InvalidNameForTheControl_0_), GetType().Name));
            }

            try
            {
                // Validation changes the model here: an empty animation becomes "Default".
                if (Animation.IsNullOrEmpty())
                {
                    Animation = "Default";
                }
                else
                {
                    // Any exception from parsing lands in the catch below and is reported as an
                    // invalid animation instead of being thrown.
                    var animation = CustomAnimationConverter.FromStringRepresentation(Animation);
                    if (animation.Type == CustomAnimationTypes.Custom)
                    {
                        // A custom animation needs at least one entry in AnimationSet. A null set
                        // counts as empty.
                        if ((animation.AnimationSet?.Count ?? 0) == 0)
                        {
                            messages.AddError(ResourcesHelper.GetValue(nameof(Resources.Controllnfo_DefineValidAnimationForTheControl_0_), GetType().Name));
                        }
                    }
                }
            }
            catch
            {
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.Controllnfo_AnimationForControl_0_IsNotValid_), GetType().Name));
            }

            // The base checks run after this class's checks, so their messages come after these.
            base.Validate(messages);
        }


        /// <summary>
        /// Erzeugt eine neue Control-Id.
        /// </summary>
        public void ResetID()
        {
            ID = Guid.NewGuid().ToString("N");
        }


        /// <summary>
        /// Vor dem Desearialisieren "Events" versteckt. Der Serialisierer Newtonsoft.Json überschreibt dieses bei der Desearialisierung von abgeleiteten Instanzen. 
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            // Newtonsoft.Json reuses an existing collection and adds to it during deserialization.
            // The constructor has already filled Events with one entry per associated event, so
            // clearing it here stops the stored events from being appended to those defaults.
            // CheckAndRestoreEvents rebuilds the list afterwards.
            this.Events = null;
        }


        /// <summary>
        /// After the deserialisation, the events are checked for completeness (new events from the new software version) and for currency (obsolete events).
        /// The existing classes are then adapted. 
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // The list must be rebuilt against the current event attributes before the search for
            // unknown names below runs. If Events came back null or empty, this step also fills it
            // with fresh entries.
            CheckAndRestoreEvents();

            if (this.Events is { Count: > 0 })
            {
                // Old, Unknown Events searcher 
                var existEventNames = this.GetType()
                    .GetCustomAttributes(typeof(AssociatedEventAttribute), true)
                    .Cast<AssociatedEventAttribute>()
                    .ToArray()
                    .Select(a => a.Name)
                    .ToArray();

                // Unknown entries are collected first and removed afterwards, because removing
                // items from Events while it is being enumerated would throw.
                List<ControlEventScriptInfo> wrongEvents = null;
                foreach (var eventInfo in this.Events)
                {
                    if (!existEventNames.Contains(eventInfo.Name))
                    {
                        wrongEvents ??= new List<ControlEventScriptInfo>();
                        wrongEvents.Add(eventInfo);
                    }
                }

                if (wrongEvents is { Count: > 0 })
                {
                    foreach (var info in wrongEvents)
                    {
                        this.Events.Remove(info);
                    }
                }
            }
        }


        /// <summary>
        /// Checks the events for completeness and currency. 
        /// </summary>
        private void CheckAndRestoreEvents()
        {

            // Read the most up-to-date event information out of the references type class. 
            var bced = this.GetType()
                .GetCustomAttributes(typeof(AssociatedEventAttribute), true).Cast<AssociatedEventAttribute>().ToArray()
                .Select(a => new ControlEventScriptInfo { Name = a.Name, ParameterType = a.MockType.Name.Replace("Mock", string.Empty) }).ToArray();

            // A missing or empty stored list is treated like a new control. Every associated event
            // gets an entry with no script.
            if (this.Events == null || this.Events.Count == 0)
            {
                this.Events = new EventScriptInfoCollection<ControlEventScriptInfo>();
                foreach (var info in bced)
                {
                    this.Events.Add(info);
                }
            }
            else
            {

                // Old events could have duplicates -> defensive programing.
                var oldEvents = this.Events.Where(e => e is not null && e.Name.IsNotNullOrEmpty()).GroupBy(e => e.Name)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

                // The rebuilt list follows the order of the attributes, not the stored order. It
                // holds exactly one entry per associated event, so stored events without an
                // attribute are left out.
                var tmpEvents = new EventScriptInfoCollection<ControlEventScriptInfo>();

                foreach (var bId in bced)
                {
                    if (oldEvents.TryGetValue(bId.Name, out var oldEvt))
                    {
                        // Since script strings can be present in a number of different states (nothing added, event default defined, custom), only the parameter styles of the certain events may be transferred.
                        oldEvt.ParameterType = bId.ParameterType;
                        // The stored entry object is reused, so its script survives. Only
                        // ParameterType is taken from the attribute.
                        tmpEvents.Add(oldEvt);
                    }
                    else
                    {
                        // An event that has an attribute but was not stored gets the fresh entry
                        // with an empty script.
                        tmpEvents.Add(bId);
                    }
                }

                this.Events = tmpEvents;
            }
        }

        /// <summary>
        /// Returns ignored properties for conditional formatting.
        /// </summary>
        /// <returns>Properties as IList.</returns>
        public virtual IList GetIgnoredPropertiesForConditionalFormatting() => null;

        /// <summary>
        /// Returns properties order for conditional formatting.
        /// </summary>
        /// <returns>Properties as IList.</returns>
        public virtual IList GetPropertiesOrderForConditionalFormatting() => null;


        /// <summary>
        /// Liefert die Liste der für die PropertyGrid verwendeten Properties dieser Klasse zurück. 
        /// </summary>
        /// <param name="isDragging">Legt fest, ob gerade eine Drag und Drop Operation über den Designer ausgeführt wird (dann macht das Zeigen von Position und Größe keinen Sinn).</param>
        /// <returns>Aufzählung der Properties, die in der PropertyGrid anzuzeigen sind.</returns>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // While dragging, size and position are left out, because they change continuously
            // during the drag.
            var propList = new List<string> { nameof(Name), nameof(IsUsedInScript),
                                              nameof(Visibility), nameof(Fixed), nameof(ConditionalFormatting) };

            if (!isDragging)
            {
                propList.AddRange(new List<string> { nameof(Width), nameof(Height), nameof(Top), nameof(Left) });
            }

            return propList;
        }


        /// <summary>
        /// Liefert die Liste der für die PropertyGrid verwendeten Properties dieser Klasse zurück, wenn mehrere Controls ausgewählt wurden. 
        /// </summary>
        /// <returns>Enumeration of the Properties for the PropertyGrid when the user has selected multiple controls.</returns>
        public override IList GetPropertiesForGridInMultipleSelection()
        {
            // This relies on GetPropertiesForGrid returning a List<string>. Overrides must keep
            // that return type for the removal below to work.
            var propList = (this.GetPropertiesForGrid(false) as List<string>);
            // Name, size and position are unique to each control and cannot be applied to several
            // controls at once.
            propList.Remove(nameof(Name), nameof(Width), nameof(Height), nameof(Top), nameof(Left), nameof(Events));
            return propList;
        }


        /// <summary>
        /// Tries to apply a property in a multiple selection. 
        /// </summary>
        /// <param name="multipleSelectionModel">A additional Controlinfo with the new ControlInfo.</param>
        /// <param name="propertyName">Name of the Property.</param>
        /// <param name="propertyValue">Value of the Property.</param>
        /// <returns>False.</returns>
        public virtual bool TryUsePropertyInMultipleSelection(DesignPropertyInfo multipleSelectionModel, string propertyName, object propertyValue) => false;


        /// <summary>
        /// Checks whether the ControlInfo uses a given resource element.
        /// </summary>
        /// <param name="element">Element to be checked.</param>
        /// <returns>
        ///   <c>true</c> if element uses the resource; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsDataElementUsed(DataElementInfo element)
        {
            return false;
        }

        /// <summary>
        /// Checks whether the ControlInfo uses a given resource.
        /// </summary>
        /// <param name="resource">Resource to be checked.</param>
        /// <returns>
        ///   <c>true</c> if resource uses the resource; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsResourceElementUsed(ResourceInfo resource)
        {
            return false;
        }

        /// <summary>
        /// Checks whether the current control used a specific style element.
        /// </summary>
        /// <param name="style">Style to search for.</param>
        /// <returns>True if is used; otherwise, false.</returns>
        public virtual bool IsStyleElementUsed(StyleInfo style)
        {
            return false;
        }

        /// <summary>
        /// Updates all references regarding the style name information on the control.
        /// </summary>
        /// <param name="oldName">Old style name.</param>
        /// <param name="newName">New style name.</param>
        public virtual void UpdateStyleReferences(string oldName, string newName)
        {
            // Only controls that implement IFontBasedControl have their font's style name renamed.
            // Conditional formatting is checked for every control.
            if (this is IFontBasedControl fontBasedControl)
            {
                fontBasedControl.Font = BindingHelper.UpdateStyleName(fontBasedControl.Font, oldName, newName);
            }

            // The stored formatting is replaced only when the helper reports that it changed
            // something.
            if (BindingHelper.TryUpdateStyleNameInConditionalFormatting(oldName, newName, this.ConditionalFormatting, out string result))
            {
                this.ConditionalFormatting = result;
            }
        }

        /// <summary>
        /// Returns the names of all DataElementInfos that are referenced in this Control. 
        /// </summary>
        /// <returns>Array of DataElement names.</returns>
        public virtual IList<string> GetDataElementReferences() => BindingHelper.GetDataElementReferences(this, true);

        /// <summary>
        /// Updates the data element references in this control if they are changed in the project. 
        /// </summary>
        /// <param name="oldName">The old name of the data element.</param>
        /// <param name="newName">The changed (new) name of the data element.</param>
        public virtual void UpdateDataElementReferences(string oldName, string newName) => BindingHelper.UpdateElementName((string[])null, oldName, newName, this, true);

        /// <summary>
        /// Checks whether the control is a resource control or not. 
        /// </summary>
        /// <returns>True when the control was a resourcecontroll</returns>
        public virtual bool IsResourceControl() => GetType().GetProperties().Any(p => p.PropertyType.Equals(typeof(ResourceInfo)));


        /// <summary>
        /// Checks whether the control has a resource property an returns it. 
        /// </summary>
        /// <param name="resource"></param>
        /// <returns>True when the control has a resource property. </returns>
        public virtual bool TryGetResource(out ResourceInfo resource)
        {
            // Only the first public ResourceInfo property found by reflection is read. If its
            // value is null, the method returns false.
            resource = GetType().GetProperties().FirstOrDefault(p => p.PropertyType.Equals(typeof(ResourceInfo)))?.GetValue(this) as ResourceInfo;
            return resource is not null;
        }

        /// <summary>
        /// Checks whether the control has a template property and returns it.
        /// </summary>
        /// <param name="template">Found template.</param>
        /// <returns>True when the control has a template property; otherwise, false.</returns>
        internal virtual bool TryGetTemplate(out TemplateInfo template)
        {
            // Same rule as TryGetResource: the first public TemplateInfo property is read, and a
            // null value gives false.
            template = GetType().GetProperties().FirstOrDefault(p => p.PropertyType.Equals(typeof(TemplateInfo)))?.GetValue(this) as TemplateInfo;
            return template is not null;
        }

        /// <summary>
        /// Method to adapt the controls width and height depends on the screen-size. 
        /// </summary>
        /// <param name="screenWidth">Screenwidth</param>
        /// <param name="screenHeight">Screenheight</param>        
        public virtual void AdjustBoundsToFitScreenSize(double screenWidth, double screenHeight)
        {
            double left = this.Margin.Left;
            double top = this.Margin.Top;
            double width = this.Width;
            double height = this.Height;

            // The control is moved when it starts beyond the screen or when its right edge reaches
            // or passes it. For example, with a screen width of 800, left 700 and width 200, left
            // becomes 600. With left 600 and width 200 the sum is exactly 800, so the branch runs
            // but left stays 600.
            if (left >= screenWidth || left + width >= screenWidth)
            {
                left = screenWidth - width;
                // If the control is wider than the screen, it is shrunk to half the screen and
                // placed against the right edge. For example, with a screen width of 800 and width
                // 1000, width becomes 400 and left becomes 400.
                if (left < 0)
                {
                    width = Math.Round(screenWidth / 2.0);
                    left = screenWidth - width;
                }
            }
            // Vertical handling follows the same rules. For example, with a screen height of 600,
            // top 500 and height 300, top becomes 300.
            if (top >= screenHeight || top + height >= screenHeight)
            {
                top = screenHeight - height;
                if (top < 0)
                {
                    height = Math.Round(screenHeight / 2.0);
                    top = screenHeight - height;
                }
            }

            // Margin, Width and Height are assigned only when their values differ, so unchanged
            // bounds raise no change notifications.
            if (top != this.Margin.Top || left != this.Margin.Left)
            {
                this.Margin = new ThicknessInfo(left, top);
            }

            if (this.Width != width)
            {
                this.Width = width;
            }

            if (this.Height != height)
            {
                this.Height = height;
            }
        }


        /// <summary>
        /// Adds the attributes of a control to a writer which render to a xaml-file (For conversion a project in a xaml-file).
        /// </summary>
        /// <param name="writer">Xml-Writer</param>
        public virtual void ToXamlWithoutShadowControl(XmlTextWriter writer)
        {
            ToXamlWithoutShadowControl(writer, false, false);
        }

        /// <summary>
        /// Adds the attributes of a control to a writer which render to a xaml-file (For conversion a project in a xaml-file).
        /// </summary>
        /// <param name="writer">Xml-Writer</param>
        /// <param name="ignoreBackground">If set to <c>true</c> ignores the background of the control.</param>
        /// <param name="ignorePadding">If set to <c>true</c> ignores the padding of the control.</param>
        public virtual void ToXamlWithoutShadowControl(XmlTextWriter writer, bool ignoreBackground, bool ignorePadding)
        {
            // The name is written only when it is valid. An empty or invalid name simply produces
            // no name attribute.
            if (Name.IsValidName())
            {
                // In the template designer context the name goes into the attached
                // ObdenixXaml.Name property instead of the plain Name attribute.
                if (ObjectContext.Get(ObjectContextID.TemplateDesignerSpName, false))
                {
                    writer.WriteAttributeString("controls:ObdenixXaml.Name", Name);
                }
                else
                {
                    writer.WriteAttributeString("Name", Name);
                }
            }

            writer.WriteAttributeString("ID", ID);
            if (!Visibility)
            {
                writer.WriteAttributeString("Visibility", System.Windows.Visibility.Collapsed.ToString());
            }

            // Widths and heights are formatted with InvariantCulture so the decimal point does not
            // depend on the machine's culture. NaN values are left out.
            if (!double.IsNaN(Width)) writer.WriteAttributeString("Width", Width.ToString(CultureInfo.InvariantCulture));
            if (!double.IsNaN(Height)) writer.WriteAttributeString("Height", Height.ToString(CultureInfo.InvariantCulture));

            if (Margin != ThicknessInfo.NaN) writer.WriteAttributeString("Margin", Margin.ToString());

            if (!ignorePadding && Padding != null)
            {
                Padding.ToXaml(writer);
            }

            // Top and left alignment make Margin act as an absolute offset from the top-left
            // corner of the parent.
            writer.WriteAttributeString("VerticalAlignment", "Top");
            writer.WriteAttributeString("HorizontalAlignment", "Left");

            if (!ignoreBackground && !Background.IsNullOrEmpty())
            {
                // Gradient strings are not written as a plain Background value. They go through
                // the attached SolidOrGradientSetting property, prefixed with "Background:".
                if (ColorHelper.IsGradientString(Background))
                {
                    writer.WriteAttributeString("controls:ObdenixXaml.SolidOrGradientSetting", $"{nameof(Background)}:{Background}");
                }
                else
                {
                    writer.WriteAttributeString("Background", Background);
                }
            }

            if (!Animation.IsNullOrEmpty())
            {
                writer.WriteAttributeString("controls:ObdenixXaml.Animation", Animation);
                // The loop type is only written together with an animation.
                writer.WriteAttributeString("controls:ObdenixXaml.AnimationLoopType", AnimationLoopType.ToString());
            }

            // Group data is written last, after all the other attributes.
            ToXamlGroupData(writer);
        }

        /// <summary>
        /// Adds the attributs of the ShadowFrame to a writer.
        /// </summary>
        /// <param name="writer">XmlWriter</param> 
        public virtual void ToXamlShadowFrameAttributes(XmlTextWriter writer)
        {
            // Scripted titles are registered on this local binder instead of being written as
            // attributes.
            var bindinger = new ScriptBinder();

            if (bindinger.IsScriptDefined(Title))
            {
                bindinger.BindToProperty("Title", Title);
            }
            else if (Title.IsNotNullOrEmpty())
            {
                // ToXamlBindingString returns the text unchanged when it is not a binding. It
                // returns an empty string only for a null value.
                string bindString = ToXamlBindingString(Title);
                writer.WriteAttributeString("Title", bindString == string.Empty ? Title : bindString);
            }


            if (bindinger.IsScriptDefined(Subtitle))
            {
                bindinger.BindToProperty("Subtitle", Subtitle);
            }
            else if (Subtitle.IsNotNullOrEmpty())
            {
                string bindString = ToXamlBindingString(Subtitle);
                writer.WriteAttributeString("Subtitle", bindString == string.Empty ? Title : bindString);
            }

            // A depth of 0 is the default and is not written.
            if (this.ShadowDepth != 0)
            {
                writer.WriteAttributeString("ShadowDepth", this.ShadowDepth.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Adds the special background of a ShadowFrame to a writer.
        /// </summary>
        /// <param name="writer">XmlWriter</param> 
        public virtual void ToXamlSpecialShadowFrameBackground(XmlTextWriter writer)
        {
            // A shadow frame with an empty or transparent background takes the screen's
            // background, so the shadow has a solid surface. If the screen also has none, White is
            // used.
            if ((ShadowDepth != 0) && (Background.IsNullOrEmpty() || Background == "#00FFFFFF"))
            {
                var bg = ObjectContext.Get<ScreenInfo>()?.Background;
                if (bg.IsNullOrEmpty() || bg == "#00FFFFFF")
                {
                    bg = "White";
                }

                if (ColorHelper.IsGradientString(bg))
                {
                    writer.WriteAttributeString("controls:ObdenixXaml.SolidOrGradientSetting", $"{nameof(Background)}:{bg}");
                }
                else
                {
                    writer.WriteAttributeString("Background", bg);
                }
            }
            else if (!Background.IsNullOrEmpty())
            {
                if (ColorHelper.IsGradientString(Background))
                {
                    writer.WriteAttributeString("controls:ObdenixXaml.SolidOrGradientSetting", $"{nameof(Background)}:{Background}");
                }
                else
                {
                    writer.WriteAttributeString("Background", Background);
                }
            }
        }


        /// <summary>
        /// Adds the group number of a control to a writer which render to a xaml-file (For conversion a project in a xaml-file).
        /// </summary>
        /// <param name="writer">Xml-Writer</param>
        public virtual void ToXamlGroupData(XmlTextWriter writer)
        {
            // A GroupNumber of 0 or less means the control is not grouped. Groups are also never
            // written while a template is being created.
            if (GroupNumber > 0 && !ObjectContext.GetCombined(ObjectContextID.TemplateDesignerCreate, false))
            {
                writer.WriteAttributeString("controls:ObdenixXaml.Group", GroupNumber.ToString());
            }
        }

        /// <summary>
        /// Fügt die Control-Attribute zu einem XML-Writer hinzu. 
        /// </summary>
        /// <param name="writer">Xml-Writer</param>
        public virtual void ToXaml(XmlTextWriter writer)
        {
            ToXaml(writer, false, false);
        }

        /// <summary>
        /// Adds the attributes of a control to a writer which render to a xaml-file (For conversion a project in a xaml-file).
        /// </summary>
        /// <param name="writer">Xml-Writer</param>
        /// <param name="ignoreBackground">If set to <c>true</c> ignores the background of the control.</param>
        /// <param name="ignorePadding">If set to <c>true</c> ignores the padding of the control.</param>        
        public virtual void ToXaml(XmlTextWriter writer, bool ignoreBackground, bool ignorePadding)
        {
            // The shadow frame attributes are written after the base attributes, so both end up on
            // the same element.
            ToXamlWithoutShadowControl(writer, ignoreBackground, ignorePadding);
            ToXamlShadowFrameAttributes(writer);
        }

        /// <summary>
        /// Adds the attributes of a control to a writer which render to a xaml-file (For conversion a project in a xaml-file).
        /// </summary>
        /// <param name="writer">Xml-Writer</param>
        /// <param name="scriptBinder">All event and properties scripted to the control</param>
        public virtual void ToXaml(XmlTextWriter writer, ScriptBinder scriptBinder)
        {
            // Add all exisitng scripts.
            scriptBinder ??= new ScriptBinder();
            if (Events is { Count: > 0 })
            {
                // Only events that have a script are bound. Entries with an empty script produce
                // no attribute.
                foreach (var eventInfo in Events.Where(e => !e.Script.IsNullOrEmpty()))
                {
                    scriptBinder.BindToEvent(eventInfo.Name, ScriptHelper.MakeCode(eventInfo.Script));
                }
            }


            writer.WriteAttributeString(scriptBinder); // Hole die Script-Properties-Informationen aus dem Bindungsobjekt.
        }

        /// <summary>
        /// Convert a value to ObdenixXamlBindingString.
        /// </summary>
        /// <param name="bindingValue">Original value.</param>
        /// <returns>A string which could be used in a XAML-file.</returns>
        public virtual string ToXamlBindingString(string bindingValue)
        {
            // A value that does not parse as a binding is returned as it stands, and null becomes
            // an empty string. The checks below apply in a fixed order: template creation first,
            // then the parent data context, then the normal binding. If the chosen conversion
            // returns null, the original value is used.
            var db = DesignerBinding.Parse(bindingValue, false);
            if (db is null)
            {
                return bindingValue ?? string.Empty;
            }

            if (ObjectContext.Get(ObjectContextID.TemplateDesignerCreate, false))
            {
                return db.ToXamlBindingStringForTemplate() ?? bindingValue;
            }

            if (ObjectContext.Get(ObjectContextID.ToXamlParentDataContextBinding, false))
            {
                return db.ToXamlParentDataContextBindingString() ?? bindingValue;
            }

            return db.ToXamlBindingString() ?? bindingValue;
        }

        /// <summary>
        /// Writes attributes for conditional formatting and writes and end tag.
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        protected void WriteEndElement(XmlTextWriter writer)
        {
            // The conditional formatting attribute has to be written before the element is closed,
            // because attributes cannot be added after WriteEndElement.
            WriteConditionalFormattingAttribute(writer);
            writer.WriteEndElement();
        }


        /// <summary>
        /// Writes attribute for conditional formatting.
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        protected void WriteConditionalFormattingAttribute(XmlTextWriter writer)
        {
            if (!ConditionalFormatting.IsNullOrEmpty())
            {
                writer.WriteAttributeString("controls:ObdenixXaml.ConditionalFormatting", ConditionalFormatting);
            }
        }

        #endregion
    }
}
