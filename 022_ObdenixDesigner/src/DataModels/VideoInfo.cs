/*
 * Models a video control for the designer and exports it as XAML. The source can be a resource
 * file, a URL or a camera, with playback flags and camera settings alongside. Validate reports an
 * error when the chosen source type lacks its value, and ToXaml writes nothing in those same cases
 * and also when the file path starts with "pack:". Cloning deep-copies the resource through its
 * own Clone and copies the other values directly.
 */
using Obdenix.Common;
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.JSON;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.ExtensionKit;
using Obdenix.Localization;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Text.Json.Serialization;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName(nameof(Resources.MainWindow_Video)), DisplayIcon("pb_control_video"),
        DebuggerDisplay("Video: {Source}"), AssociatedMock(typeof(VideoMock)), AssociatedVisual(typeof(VideoItem)),
        PbControlEditor(typeof(VideoInfoEditor), typeof(MultipleVideoInfoEditor))]
    class VideoInfo : ControlInfo
    {
        /// <summary>
        /// Source types of older packages that the loading migration rewrites; the numbers are the
        /// stored ones it compares (WebUrl = MediaUri's 3, YouTubeVideo the first number the
        /// current VideoSourceTypes no longer has).
        /// </summary>
        public enum VideoSourceType
        {
            WebUrl = 3,
            YouTubeVideo = 4
        }

        private bool _loop;
        private bool _mute;
        private bool _startAutomatically;
        private ResourceInfo _resource;
        internal string LastResourceFilename;

        private Obdenix.Controls.VideoSourceTypes _sourceTypes;

        [Display(Name = nameof(Resources._General_Type), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 2),
            Category("App"), ItemsSource(typeof(ControlInfoEnumItemsSource<Obdenix.Controls.VideoSourceTypes>))]
        public Obdenix.Controls.VideoSourceTypes SourceType
        {
            get { return _sourceTypes; }
            set { SetProperty(value, ref _sourceTypes); }
        }

        [Display(Name = nameof(Resources._General_Data_Resource), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 3),
            Category("Gen"), Editor(typeof(VideoResourcePropertyEditor), typeof(VideoResourcePropertyEditor)), JsonConverter(typeof(SharedResourceInfoJsonConverter))]
        public ResourceInfo Resource
        {
            get { return _resource; }
            // This is the only setter here that passes a third argument to SetProperty.
            set { SetProperty(value, ref _resource, true); }
        }

        private string _filename;

        [Display(Name = nameof(Resources._General_FileName), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 3),
            Category("Gen"), Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor)), ConditionalFormattingProperty(null), ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        public string Filename
        {
            get { return _filename; }
            set { SetProperty(value, ref _filename); }
        }

        private string _url;

        [Display(Name = nameof(Resources._General_URL), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 3),
            Category("Gen"), Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor)), ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor)), DefaultDialog]
        public string Url
        {
            get { return _url; }
            // A null URL is stored as empty. The constructor never assigns Url, though, so the
            // backing field stays null until something sets it.
            set { SetProperty((value ?? string.Empty), ref _url); }
        }

        [Display(Name = nameof(Resources._General_Loop), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 4),
            Category("Gen"), CopyableStyle]
        public bool Loop
        {
            get { return _loop; }
            set { SetProperty(value, ref _loop); }
        }

        [Display(Name = nameof(Resources._General_Mute), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 5),
            Category("Gen"), CopyableStyle]
        public bool Mute
        {
            get { return _mute; }
            set { SetProperty(value, ref _mute); }
        }

        [Display(Name = nameof(Resources._General_StartAutomatically), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 6),
            Category("Gen"), CopyableStyle]
        public bool StartAutomatically
        {
            get { return _startAutomatically; }
            set { SetProperty(value, ref _startAutomatically); }
        }

        /// <summary>
        /// Kept as text so it can hold either a number or a data element name; the constructor
        /// starts it at "0", and ToXaml exports it through ToXamlBindingString.
        /// </summary>
        private string _cameraIndex;

        [Editor(typeof(DoubleOrDataElementPropertyEditor), typeof(DoubleOrDataElementPropertyEditor)), ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
        public string CameraIndex
        {
            get => _cameraIndex;
            set => SetProperty(value, ref _cameraIndex);
        }

        private bool _showCameraSettings;

        /// <summary>
        /// This property and CameraResolution have no Display attribute and are not in the grid
        /// list, but they are still cloned and exported.
        /// </summary>
        public bool ShowCameraSettings
        {
            get => _showCameraSettings;
            set => SetProperty(value, ref _showCameraSettings);
        }

        private Obdenix.Controls.VideoSourceResolution _cameraResolution;

        public Obdenix.Controls.VideoSourceResolution CameraResolution
        {
            get => _cameraResolution;
            set => SetProperty(value, ref _cameraResolution);
        }

        private bool _fullPower;

        [Display(Name = nameof(Resources.VideoInfo_FullPower), Description = nameof(Resources.VideoInfo_FullPower_Description), GroupName = nameof(Resources._General_Advanced), ResourceType = typeof(Resources), Order = 9),
            Category("Log"), CopyableStyle]
        public bool FullPower
        {
            get { return _fullPower; }
            set { SetProperty(value, ref _fullPower); }
        }

        public VideoInfo()
        {
            // Mute, ShowCameraSettings and FullPower keep their default of false, SourceType keeps
            // the enum's zero value, and Filename, Url and Resource start null.
            Width = 500;
            Height = 400;
            Loop = true;
            StartAutomatically = true;
            CameraIndex = "0";
            CameraResolution = Obdenix.Controls.VideoSourceResolution.HD_1280x720;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
        }

        protected override object CloneOverride()
        {
            return new VideoInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<VideoInfo>(c =>
            {
                // The resource is cloned rather than shared, so editing the copy's resource leaves
                // this one untouched; with no resource, the copy keeps its own null.
                if (Resource != null)
                    c.Resource = Resource.Clone() as ResourceInfo;
                c.Loop = Loop;
                c.Mute = Mute;
                c.StartAutomatically = StartAutomatically;
                c.Url = Url;
                c.SourceType = SourceType;
                c.CameraIndex = CameraIndex;
                c.ShowCameraSettings = ShowCameraSettings;
                c.CameraResolution = CameraResolution;
                c.Filename = Filename;
                c.FullPower = FullPower;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Only two cases fail: a File source with no resource, and a MediaUri source with a
            // null or blank URL. Any other source type passes without an error here.
            if (((Resource == null) && (SourceType == Obdenix.Controls.VideoSourceTypes.File))
            || (string.IsNullOrWhiteSpace(Url) && (SourceType == Obdenix.Controls.VideoSourceTypes.MediaUri)))
            {
                messages.AddError(ResourcesHelper.GetValue("Videolnfo_SourcePropertyMustBeDefinedForVideo_"));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Title, Subtitle, ShadowDepth, Background and Padding are inherited members added by
            // name. SourceType, Url and the camera settings do not appear in this list.
            IList properties = base.GetPropertiesForGrid(isDragging);
            properties.Add(nameof(Resource));
            properties.Add(nameof(Loop));
            properties.Add(nameof(Mute));
            properties.Add(nameof(StartAutomatically));
            properties.Add(nameof(Title));
            properties.Add(nameof(Subtitle));
            properties.Add(nameof(ShadowDepth));
            properties.Add(nameof(Background));
            properties.Add(nameof(Padding));
            properties.Add(nameof(Filename));
            properties.Add(nameof(FullPower));
            return properties;
        }

        public override bool IsResourceElementUsed(ResourceInfo resource)
        {
            // The match is limited to video resources through ResourceInfoTypes.Video.
            return BindingHelper.ContainsResource(Resource, resource, ResourceInfoTypes.Video, this);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            if (SourceType == Obdenix.Controls.VideoSourceTypes.File)
            {
                // A file source with no resource, no path or a path beginning with "pack:"
                // produces no element at all. Validate does not flag the "pack:" case, so such a
                // control passes validation but is not exported.
                if (Resource == null || Resource.Path == null || Resource.Path.StartsWith("pack:"))
                    return;
            }

            // A MediaUri source with a blank URL is likewise left out of the XAML entirely rather
            // than written empty.
            if (SourceType == Obdenix.Controls.VideoSourceTypes.MediaUri && string.IsNullOrWhiteSpace(Url))            
                return;

            writer.WriteStartElement("controls:ObdenixVideo");
            base.ToXaml(writer);
            // The resource writes its own output after the base attributes; with no resource,
            // nothing is added.
            Resource?.ToXml(writer);
            // The three playback flags are always written, as "True" or "False", whatever their
            // value.
            writer.WriteAttributeString("IsLooping", Loop ? "True" : "False");
            writer.WriteAttributeString("Mute", Mute ? "True" : "False");
            writer.WriteAttributeString("StartAutomatically", StartAutomatically ? "True" : "False");
            // The enum member name is written, so renaming a VideoSourceTypes member changes the
            // exported text.
            writer.WriteAttributeString("SourceType", SourceType.ToString());
            writer.WriteAttributeString("Url", ToXamlBindingString(Url));
            writer.WriteAttributeString("CameraIndex", ToXamlBindingString(CameraIndex));
            writer.WriteAttributeString("ShowCameraSettings", ShowCameraSettings.ToString());
            writer.WriteAttributeString("CameraResolution", CameraResolution.ToString());
            writer.WriteAttributeString("Filename", ToXamlBindingString(Filename));
            // FullPower is only written when true, so the attribute is absent when it is off.
            if (FullPower) writer.WriteAttributeString("FullPower", "True");
            WriteEndElement(writer);
        }
    }
}
