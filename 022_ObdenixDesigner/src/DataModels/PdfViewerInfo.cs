/*
 * Models a PDF viewer control whose document comes from a project resource when SourceType is
 * Resource, and from the Base64Document text otherwise. The control is exported as a
 * ObdenixPDFViewer XAML element. The remaining settings (page, fit mode, zoom, interactivity, file
 * name) are plain properties that are cloned, listed for the property grid and written as
 * attributes. ToXaml writes every attribute before the resource, which may add child content, and
 * it writes no element at all for a Resource source without a resource.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using System.Xml;
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.JSON;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [System.Diagnostics.DebuggerDisplay("PDF Viewer: {Source}")]
    [LocalizedDisplayName("MainWindow_PDFViewer")]
    [DisplayIcon("pb_control_pdf_viewer")]
    [AssociatedMock(typeof(PDFViewerMock))]
    [AssociatedVisual(typeof(PDFViewerItem))]
    [PbControlEditor(typeof(PDFViewerInfoEditor), typeof(MultiplePDFViewerInfoEditor))]
    class PDFViewerInfo : ControlInfo
    {
        internal string LastResourceFilename = null;

        #region Wrapped Properties

        private PdfSourceTypes _sourceType;
        private ResourceInfo _resource;
        private string _base64Document;
        /// <summary>
        /// Page and Zoom get their defaults here rather than in the constructor, so a new viewer
        /// has Page 1 and Zoom 77.
        /// </summary>
        private int _page = 1;
        private int _refreshTime;
        private PdfViewMode _fitToScreen;
        private int _zoom = 77;
        private bool _isInteractive;
        private string _filename;

        [Display(Name = Constants.ResourceGeneral + "_SourceType", GroupName = Constants.ResourceGeneral + "_General", Order = 2, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<PdfSourceTypes>))]
        public PdfSourceTypes SourceType
        {
            get { return _sourceType; }
            set { SetProperty(value, ref _sourceType, nameof(SourceType)); }
        }

        [Display(Name = Constants.ResourceGeneral + "_Data_Resource", GroupName = Constants.ResourceGeneral + "_General", Order = 3, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(PDFResourcePropertyEditor), typeof(PDFResourcePropertyEditor))]
        [JsonConverter(typeof(SharedResourceInfoJsonConverter))]
        public ResourceInfo Resource
        {
            get { return _resource; }
            set { SetProperty(value, ref _resource, nameof(Resource), true); }
        }


        /// <summary>
        /// Exported only when SourceType is not Resource. It may hold literal text or a script,
        /// which ToXaml turns into a binding.
        /// </summary>
        [Display(Name = Constants.ResourceGeneral + "_Base64Document", GroupName = Constants.ResourceGeneral + "_General", Order = 3, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        public string Base64Document
        {
            get { return _base64Document; }
            set { SetProperty(value, ref _base64Document, nameof(Base64Document)); }
        }


        [Display(Name = Constants.ResourceGeneral + "_Page", GroupName = Constants.ResourceGeneral + "_General", Description = Constants.ResourcePDFViewerInfo + "_NumberOfThePageToDisplay", Order = 4, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        public int Page
        {
            get { return _page; }
            set { SetProperty(value, ref _page, nameof(Page)); }
        }

        [Display(Name = Constants.ResourceGeneral + "_ReloadInterval", GroupName = Constants.ResourceGeneral + "_General", Description = Constants.ResourceGeneral + "_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_", Order = 5, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        public int RefreshTime
        {
            get { return _refreshTime; }
            set { SetProperty(value, ref _refreshTime, nameof(RefreshTime)); }
        }

        [Display(Name = Constants.ResourcePDFViewerInfo + "_FitToScreen", GroupName = Constants.ResourceGeneral + "_General", Order = 5, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [CopyableStyle]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<PdfViewMode>))]
        public PdfViewMode FitToScreen
        {
            get { return _fitToScreen; }
            set { SetProperty(value, ref _fitToScreen, nameof(FitToScreen)); }
        }

        [Display(Name = Constants.ResourceGeneral + "_Zoom", GroupName = Constants.ResourceGeneral + "_General", Order = 6, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        [CopyableStyle]
        public int Zoom
        {
            get { return _zoom; }
            set { SetProperty(value, ref _zoom, nameof(Zoom)); }
        }

        [Display(Name = "Controls_Interactive", GroupName = Constants.ResourceGeneral + "_General", Order = 7, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [CopyableStyle]
        public bool IsInteractive
        {
            get { return _isInteractive; }
            set { SetProperty(value, ref _isInteractive, nameof(IsInteractive)); }
        }

        [Display(Name = Constants.ResourceGeneral + "_FileName", GroupName = Constants.ResourceGeneral + "_General", Order = 3, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        public string Filename
        {
            get { return _filename; }
            set { SetProperty(value, ref _filename, nameof(Filename)); }
        }

        #endregion

        #region Constructors
        
        public PDFViewerInfo()
        {
            // Only size, margin and padding are set here. The other settings keep their field
            // initialisers or type defaults, so SourceType starts at the enum's zero value.
            Width = 300;
            Height = 200;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
        }

        #endregion

        protected override object CloneOverride()
        {
            return new PDFViewerInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<PDFViewerInfo>(c =>
            {
                c.SourceType = SourceType;
                c.Resource = Resource;
                c.Base64Document = Base64Document;
                c.Page = Page;
                c.RefreshTime = RefreshTime;
                c.FitToScreen = FitToScreen;
                c.Zoom = Zoom;
                c.IsInteractive = IsInteractive;
                c.Filename = Filename;
            }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // The base list comes first, then the source settings, then the shared root
            // properties, then the display settings.
            IList properties = base.GetPropertiesForGrid(isDragging);

            // our own
            properties.Add(nameof(SourceType));
            properties.Add(nameof(Resource));
            properties.Add(nameof(Base64Document));
            properties.Add(nameof(Page));

            // from rootInfo
            properties.Add(nameof(Title));
            properties.Add(nameof(Subtitle));
            properties.Add(nameof(ShadowDepth));
            properties.Add(nameof(Background));
            properties.Add(nameof(Padding));

            properties.Add(nameof(FitToScreen));
            properties.Add(nameof(FitToScreen));
            properties.Add(nameof(Zoom));
            properties.Add(nameof(IsInteractive));
            properties.Add(nameof(Filename));

            return properties;
        }

        public override bool IsResourceElementUsed(ResourceInfo resource)
        {
            // Only the Resource property is checked, with the PDF resource type, regardless of
            // SourceType.
            return BindingHelper.ContainsResource(Resource, resource, ResourceInfoTypes.PDF, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            // A resource source with no resource produces no element at all. Without this return,
            // Resource.ToXml would be called on null.
            if (SourceType == PdfSourceTypes.Resource && Resource == null)
            {
                return;
            }

            writer.WriteStartElement("controls:ObdenixPDFViewer");

            // The base attributes are written first; every attribute below comes before any child
            // element written by Resource.ToXml at the end.
            base.ToXaml(writer);

            var binder = new ScriptBinder();

            // A non-resource source binds the document text when it holds a script, or otherwise
            // writes it as an attribute through ToXamlBindingString. A Resource source does not
            // export Base64Document at all.
            if (SourceType != PdfSourceTypes.Resource)
            {
                if (binder.IsScriptDefined(Base64Document))
                {
                    binder.BindToProperty("Base64Document", Base64Document);
                }
                else
                {
                    writer.WriteAttributeString("Base64Document", ToXamlBindingString(Base64Document));
                }
            }

            // Runs after the Base64Document binding is added, so the binder handed to the
            // inherited overload already holds it.
            ToXaml(writer, binder);

            // Enums and the bool are written with ToString, which gives member names and "True" or
            // "False"; for example, IsInteractive false writes IsInteractive="False".
            writer.WriteAttributeString("PdfSourceType", SourceType.ToString());
            writer.WriteAttributeString("Page", Page.ToString());
            writer.WriteAttributeString("FitToScreen", FitToScreen.ToString());
            writer.WriteAttributeString("Zoom", Zoom.ToString());
            writer.WriteAttributeString("IsInteractive", IsInteractive.ToString());
            // Filename always goes through ToXamlBindingString, whatever SourceType is, unlike
            // Base64Document.
            writer.WriteAttributeString("Filename", ToXamlBindingString(Filename));

            // The resource comes after every attribute, the conditional formatting one included:
            // a resource that is not in the package writes its settings as child elements.
            WriteConditionalFormattingAttribute(writer);
            // Resource is non-null here, because a Resource source with no resource returned
            // before the element was started.
            if (SourceType == PdfSourceTypes.Resource)
            {
                Resource.ToXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
