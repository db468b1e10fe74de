/*
 * Describes a rich text viewer control whose content comes either from a linked resource or from
 * RTF text held inline. It has an optional refresh interval and file name, and writes itself as a
 * controls:ObdenixRichText XAML element. Validate demands a Resource, yet ToXaml still handles a
 * missing one by embedding the inline RTF. RichTextPropertyInfo wraps that RTF string so it can
 * have its own editor.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Editors;
using Obdenix.Designer.JSON;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("MainWindow_RichText"), DisplayIcon("pb_control_rich_text")]
    [AssociatedMock(typeof(RichTextMock))]
    [AssociatedVisual(typeof(RichTextItem))]
    [AssociatedDialog(typeof(SelectResourceDialog))]
    [PbControlEditor(typeof(RichTextInfoEditor), typeof(MultipleRichTextInfoEditor))]
    class RichTextInfo : ControlInfo
    {
        private RichTextPropertyInfo _rTfProperty;
        private ResourceInfo _resource;
        private int _refreshInterval;
        private string _Filename;
        internal string LastResourceFilename;

        public RichTextInfo()
        {
            Width = 500;
            Height = 400;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
        }

        [Display(Name = "_General_Data_Resource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))] 
        [Category("Gen")]
        [Editor(typeof(RTFResourcePropertyEditor), typeof(RTFResourcePropertyEditor))]
        [JsonConverter(typeof(SharedResourceInfoJsonConverter))]
        public ResourceInfo Resource
        {
            get => _resource;
            // Unlike RefreshInterval and Filename, this setter passes raiseHasChanged: true to
            // SetProperty.
            set => SetProperty(value, ref _resource, raiseHasChanged: true);
        }

        [Display(Name = "_General_ReloadInterval", GroupName = "_General_General", Description = "_General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        public int RefreshInterval
        {
            get => _refreshInterval;
            set => SetProperty(value, ref _refreshInterval);
        }

        [Editor(typeof(RichTextEditor), typeof(RichTextEditor))]
        [DisplayName("RTF")] // not localized
        [JsonIgnore]
        public RichTextPropertyInfo RTFProperty
        {
            // Never returns null. With nothing stored, a new wrapper holding an empty string is
            // handed back, but it is not saved into the field.
            get => _rTfProperty ?? new RichTextPropertyInfo { RTFText = string.Empty };
            set => SetProperty(value, ref _rTfProperty);
        }

        [Display(Name = "_General_FileName", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ConditionalFormattingProperty]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        public string Filename 
        {
            get => _Filename;
            set => SetProperty(value, ref _Filename);
        }
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (Resource == null)
            {
                messages.AddError(
                    ResourcesHelper.GetValue(
                        "RichTextInfo_ResourcePropertyMustBeDefinedForTheRichTextViewer_"));
            }
        }

        #region Overrides of ControlInfo

        protected override object CloneOverride()
        {
            return new RichTextInfo();
        }

        /// <summary>
        /// Copies RefreshInterval, Resource and Filename onto the clone; inherited values go
        /// through base.CloneProperties.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<RichTextInfo>(c =>
            {
                c.RefreshInterval = RefreshInterval;
                c.Resource = Resource;
                c.Filename = Filename;
            }));
        }

        /// <summary>
        /// Besides its own properties, lists inherited ones such as Title, Subtitle, ShadowDepth,
        /// Background and Padding so they appear in the grid for this control.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var result = base.GetPropertiesForGrid(isDragging);
            result.Add(nameof(Resource));
            result.Add(nameof(RefreshInterval));
            result.Add(nameof(Title));
            result.Add(nameof(Subtitle));
            result.Add(nameof(ShadowDepth));
            result.Add(nameof(Background));
            result.Add(nameof(Padding));
            result.Add(nameof(Filename));
            return result;
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixRichText");
            base.ToXaml(writer);
            // Without a resource, the inline RTF is encoded to UTF-8 bytes and then to Base64 for
            // the RichText attribute; for example, the text "ab" becomes "YWI=".
            if (Resource == null)
            {
                writer.WriteAttributeString("RichText", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(RTFProperty.RTFText)));
            }
            else
            {
                // A linked resource writes its own XML through ResourceInfo.ToXml instead.
                Resource.ToXml(writer);
            }

            // Filename is always written, passed through the inherited ToXamlBindingString.
            writer.WriteAttributeString("Filename", ToXamlBindingString(Filename));
            WriteEndElement(writer);
        }

        #endregion
    }

    class RichTextPropertyInfo : InfoObject
    {
        /// <summary>
        /// Collapses null, empty and whitespace-only text to an empty string. Any other text is
        /// returned unchanged, including its surrounding spaces.
        /// </summary>
        public string ValueText
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(RTFText))
                {
                    return RTFText;
                }
                return string.Empty;
            }
        }

        private string _rtfText;

        public string RTFText
        {
            get => _rtfText;
            // Null is stored as an empty string.
            set => SetProperty(value ?? string.Empty, ref _rtfText);
        }
    }
}
