/*
 * Models an icon control whose XAML markup is stored as a template with {0} and {1} placeholders.
 * Each read of MainIcon fills them with PrimaryColor and SecondaryColor. Changing either color
 * raises a change notice for MainIcon, so its listeners learn that the formatted markup changed.
 * GetMainIconWithoutColors and CloneProperties work with the raw template instead. The constructor
 * starts from a built-in template coloured by PackageThemeService.Icon, and ToXaml writes the
 * coloured markup into a controls:ObdenixIcon element.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using ProjectColorsConverters = Obdenix.Designer.Utility.ProjectColorsConverters;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName(nameof(Resources._General_Icon))]
    [DisplayIcon("pb_control_icon")]
    [AssociatedMock(typeof(IconViewMock))]
    [AssociatedVisual(typeof(IconViewItem))]
    [AssociatedEvent("Tapped", typeof(RoutedEventArgsMock))]
    [PbControlEditor(typeof(IconInfoEditor), typeof(MultipleIconInfoEditor))]
    class IconViewInfo : ControlInfo
    {
        /// <summary>
        /// _mainIcon holds the uncoloured template. GetMainIconWithoutColors and CloneProperties
        /// read it raw, while the MainIcon getter formats it.
        /// </summary>
        private string _mainIcon;
        private string _iconName;
        private string _primaryColor;
        private string _secondaryColor;

        [Display(Name = nameof(Resources._General_Icon), GroupName = nameof(Resources._General_General), Description = nameof(Resources.IconViewInfo_DefaultOrMainIcon), Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(IconPropertyEditor), typeof(IconPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionIconEditor), null)]
        [ProjectColor(typeof(ProjectColorsConverters.IconViewColorConvertor), null)]
        public string MainIcon
        {
            // Falls back to _defaultIcon when _mainIcon is null. Example: a template containing
            // Fill="{0}", read with PrimaryColor "#FF0000", comes back as Fill="#FF0000". A
            // template with no braces is returned unchanged.
            get => string.Format(_mainIcon ?? _defaultIcon, PrimaryColor, SecondaryColor);
            set => SetProperty(value, ref _mainIcon);
        }

        public string IconName
        {
            get => _iconName;
            set => SetProperty(value, ref _iconName);
        }

        public string PrimaryColor
        {
            get => _primaryColor;
            set
            {
                // Only when SetProperty reports a change is MainIcon announced as changed too,
                // because the getter's output depends on this color.
                if (SetProperty(value, ref _primaryColor))
                {
                    RaisePropertyChanged(nameof(MainIcon));
                }
            }
        }

        public string SecondaryColor
        {
            get => _secondaryColor;
            set
            {
                if (SetProperty(value, ref _secondaryColor))
                {
                    RaisePropertyChanged(nameof(MainIcon));
                }
            }
        }

        /// <summary>
        /// A plain auto-property, so assigning it raises no change notice, unlike the other
        /// properties.
        /// </summary>
        public IconCategory IconCategory { get; set; }
        
        /// <summary>
        /// An instance field initializer, so it is already set when the constructor body runs. Its
        /// two Fill values are the {0} and {1} slots that the MainIcon getter fills.
        /// </summary>
        private string _defaultIcon = "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Canvas Width =\"10240\" Height=\"10240\"><Path Data=\"M5120 1920c530,0 960,430 960,960 0,530 -430,960 -960,960 -530,0 -960,-430 -960,-960 0,-530 430,-960 960,-960zm-640 3520c0,-176 -144,-320 -320,-320l0 -640 1280 0c176,0 320,144 320,320l0 2560c0,176 144,320 320,320l320 0 0 640 -640 0 -1280 0 -640 0 0 -640 320 0c176,0 320,-144 320,-320l0 -1920z\" Fill=\"{0}\"/><Path Data=\"M5120 640c2474,0 4480,2006 4480,4480 0,2474 -2006,4480 -4480,4480 -2474,0 -4480,-2006 -4480,-4480 0,-2474 2006,-4480 4480,-4480zm0 640c-2121,0 -3840,1719 -3840,3840 0,2121 1719,3840 3840,3840 2121,0 3840,-1719 3840,-3840 0,-2121 -1719,-3840 -3840,-3840z\" Fill=\"{1}\"/></Canvas></Viewbox>";

        /// <summary>
        /// Colors come from PackageThemeService.Icon. MainIcon is given _defaultIcon explicitly, so
        /// a new instance stores the template rather than relying on the getter's null fallback.
        /// </summary>
        public IconViewInfo()
        {
            IconName = "information";
            Width = 300;
            Height = 200;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
            PrimaryColor = PackageThemeService.Icon.Color1;
            SecondaryColor = PackageThemeService.Icon.Color2;
            MainIcon = _defaultIcon;
            IconCategory = new IconCategory("SelectIconDialog_Category_All", "All");
        }

        protected override object CloneOverride() => new IconViewInfo();

        /// <summary>
        /// Assigns backing fields directly, so no setter or change notice runs on the clone. It
        /// copies _mainIcon rather than MainIcon, so the clone keeps the placeholder template and
        /// not text with colors already filled in.
        /// </summary>
        protected override object CloneProperties(object clone) => base.CloneProperties(clone.As<IconViewInfo>(c =>
        {
            c._iconName = _iconName;
            c._mainIcon = _mainIcon;
            c._primaryColor = _primaryColor;
            c._secondaryColor = _secondaryColor;
            c.IconCategory = IconCategory;
        }));

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // MainIcon is not null here, because a null template falls back to _defaultIcon. The
            // error therefore appears only when the stored template is empty or whitespace.
            if (MainIcon.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("IconViewInfo_IconMustBeDefined"));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var properties = base.GetPropertiesForGrid(isDragging);

            properties.Add(nameof(MainIcon)); // string
            properties.Add(nameof(Title));
            properties.Add(nameof(Subtitle));
            properties.Add(nameof(ShadowDepth));
            properties.Add(nameof(Background));
            properties.Add(nameof(Padding));
            properties.Add(nameof(TappedEvent));

            return properties;
        }

        /// <summary>
        /// The cast picks the overload that takes string[] for the null first argument. A null
        /// element passes a null name through element?.Name.
        /// </summary>
        public override bool IsDataElementUsed(DataElementInfo element) => BindingHelper.ContainsElementName((string[])null, element?.Name, this, true);

        /// <summary>
        /// Base attributes and the binder pass come first. MainIcon is written last, formatted with
        /// the current colors, so the output holds concrete colors and not placeholders.
        /// </summary>
        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixIcon");
            base.ToXaml(writer);

            var binder = new ScriptBinder();

            base.ToXaml(writer, binder);

            writer.WriteAttributeString("MainIcon", MainIcon);

            WriteEndElement(writer);
        }

        /// <summary>
        /// Returns the stored template with its placeholders intact. Unlike MainIcon it applies no
        /// fallback, so it can return null.
        /// </summary>
        public string GetMainIconWithoutColors()
        {
            return _mainIcon;
        }
    }
}
