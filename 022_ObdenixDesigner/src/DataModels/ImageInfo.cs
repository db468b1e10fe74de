/*
 * Designer model for an image control: it holds where the image comes from (a resource, a file
 * name or base64 text), a refresh time and display style values, and writes them out as a XAML
 * element. Every property stores its value through the base class's SetProperty. Copying is two
 * steps: CloneOverride makes a blank ImageInfo and CloneProperties fills it from this instance.
 * Validate reports an error when the resource source type is chosen with no resource set, and
 * ToXaml writes nothing at all in that case, nor for a resource whose path starts with "pack:".
 */
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using Newtonsoft.Json;
using Obdenix.Designer.JSON;
using Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("_General_Image"), DebuggerDisplay("Image: {Resource.Path}")]
	[DisplayIcon("pb_control_image")]
	[AssociatedMock(typeof(ImageMock))]
	[AssociatedVisual(typeof(ImageItem))]
	[AssociatedEvent("Tapped", typeof(RoutedEventArgsMock))]
	[PbControlEditor(typeof(Obdenix.Designer.Controls.ImageInfoEditor), typeof(Obdenix.Designer.Controls.MultipleImageInfoEditor))]
	class ImageInfo : ControlInfo
	{
		/// <summary>
		/// These defaults apply to every new instance, including the blank one CloneOverride
		/// creates before CloneProperties fills it.
		/// </summary>
		public ImageInfo() : base()
		{
			Width = 300;
			Height = 300;
			Margin = new ThicknessInfo(10, 10);
			Padding = new PaddingInfo();
		}

		#region Properties

		[Display(Name = "_General_SourceType", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources)), Category("App")]
		[ItemsSource(typeof(ControlInfoEnumItemsSource<ImageSourceTypes>))]
		public ImageSourceTypes SourceType
		{
			get { return _sourceType; }
			set
			{
				SetProperty(value, ref _sourceType);
			}
		}

		[Display(Name = "_General_Data_Resource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources)), Category("Gen")]
		[Editor(typeof(ResourcePropertyEditor), typeof(ResourcePropertyEditor))]
		[ConditionalFormattingProperty(typeof(ConditionResourcePropertyEditor), "ResourceID")]
		[JsonConverter(typeof(SharedResourceInfoJsonConverter))]
		public ResourceInfo Resource
		{
			get { return _resource; }
			set
			{
				SetProperty(value, ref _resource, "Resource", true);
			}
		}

		[Display(Name = "_General_FileName", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources)), Category("Gen")]
		[Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
		[ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor), null)]
		[ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
		public string Filename
		{
			get { return _filename; }
			set
			{
				SetProperty(value, ref _filename);
			}
		}

		[Display(Name = "_General_Base64Image", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources)), Category("Gen")]
		[Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
		[ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor), null)]
		[ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
		public string Base64Image
		{
			get { return _base64Image; }
			set
			{
				SetProperty(value, ref _base64Image);
			}
		}

		internal string LastResourceFilename;

		[Display(Name = "Imagelnfo_RefreshTime", GroupName = "_General_General", Description = "_General_NumberOfSecondsBetweenTwoRefreshes_0_NoRefresh_", Order = 4, ResourceType = typeof(Resources)), Category("Gen")]
		[Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
		public int RefreshTime
		{
			get { return _refreshTime; }
			set
			{
				SetProperty(value, ref _refreshTime);
			}
		}

		[ConditionalFormattingProperty(typeof(ConditionOpacityEditor), "ImageOpacity")]
		[Display(Name = "_General_Opacity", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources)), Category("Gen")]
		[Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
		[CopyableStyle]
		public int ImageOpacity
		{
			get { return _opacity; }
			set
			{
				SetProperty(value, ref _opacity, "ImageOpacity");
			}
		}

		[ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditorSameCorners), "CornerRadius")]
		[Display(Name = "_General_CornerRadius", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources)), Category("Gen")]
		[Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
		[CopyableStyle]
		public CornerRadius CornerRadius
		{
			get { return _cornerRadius; }
			set
			{
				SetProperty(value, ref _cornerRadius);
			}
		}

		[ConditionalFormattingProperty(typeof(ConditionBooleanEditor), "ImageStretch")]
		[Display(Name = "_General_Stretch", GroupName = "_General_General", Order = 6, ResourceType = typeof(Resources)), Category("Gen")]
		[Editor(typeof(BooleanPropertyEditor), typeof(BooleanPropertyEditor))]
		[CopyableStyle]
		public bool ImageStretch
		{
			get { return _fitToSize; }
			set
			{
				SetProperty(value, ref _fitToSize);
			}
		}

		private ImageSourceTypes _sourceType;
		private ResourceInfo _resource;
		private string _filename;
		private string _base64Image;
		private int _refreshTime;
		private CornerRadius _cornerRadius;
		private bool _fitToSize;
		/// <summary>
		/// Opacity starts at 100, so a new image writes ImageOpacity="100" unless it is edited.
		/// </summary>
		private int _opacity = 100;
		#endregion

		/// <summary>
		/// This only makes an empty instance; CloneProperties copies the values into it afterwards.
		/// </summary>
		protected override object CloneOverride()
        {
            return new ImageInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // The lambda copies the properties this class declares onto the clone, and
            // base.CloneProperties handles the inherited ones.
            return base.CloneProperties(clone.As<ImageInfo>(c =>
            {
                c.SourceType = SourceType;
                // The resource is cloned, so editing the copy's resource leaves this one
                // untouched; a null resource stays null.
                c.Resource = Resource?.Clone() as ResourceInfo;
                c.Filename = Filename;
                c.Base64Image = Base64Image;
                c.RefreshTime = RefreshTime;
                c.ImageOpacity = ImageOpacity;
                c.CornerRadius = CornerRadius;
                c.ImageStretch = ImageStretch;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Only the resource source type is checked here; an empty Filename or Base64Image
            // raises no message.
            if (SourceType == ImageSourceTypes.Resource && Resource == null)
            {
                messages.AddError(ResourcesHelper.GetValue("Imagelnfo_SourcePropertyMustBeDefinedForImage_"));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList resultList = base.GetPropertiesForGrid(isDragging);

            // These names are appended after the base list, and some of them are inherited members
            // such as Title, Padding and TappedEvent.
            resultList.Add("SourceType");
            resultList.Add("Resource");
            resultList.Add("Filename");
            resultList.Add("Base64Image");
            resultList.Add("ScreenActivationAnimationType");
            resultList.Add("ScreenActivationAnimationTime");
            resultList.Add("ScreenDeactivationAnimationType");
            resultList.Add("ScreenDeactivationAnimationTime");
            resultList.Add("Title");
            resultList.Add("Subtitle");
            resultList.Add("ShadowDepth");
            resultList.Add("Background");
            resultList.Add("Padding");
            resultList.Add("TappedEvent");
            resultList.Add("ImageOpacity");
            resultList.Add("ImageStretch");
            resultList.Add("CornerRadius");
            
            return resultList;
        }

        public override bool IsResourceElementUsed(ResourceInfo resource)
        {
            return BindingHelper.ContainsResource(Resource, resource, ResourceInfoTypes.Image, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            // Returning here writes no element at all, so the image is left out of the XAML rather
            // than written half-filled. This check also keeps the Resource.Path calls further down
            // from running on a null resource.
            if (SourceType == ImageSourceTypes.Resource && (Resource == null || Resource.Path.StartsWith("pack:", StringComparison.InvariantCulture)))
            {
                return;
            }

            writer.WriteStartElement("controls:ObdenixCachedImage");
            
            // Common attributes go on the element opened just above, so this must come after
            // WriteStartElement.
            base.ToXaml(writer);

            // The binder collects script bindings set in the branches below and is handed to the
            // ToXaml overload at the end.
            ScriptBinder scriptBinder = new ScriptBinder();

            if (SourceType == ImageSourceTypes.Resource)
            {
                // A path that names a defined script is bound to Source. Otherwise Resource.ToXml
                // writes the resource reference itself.
                if (scriptBinder.IsScriptDefined(Resource.Path))
                {
                    scriptBinder.BindToProperty("Source", Resource.Path);
                }
                else
                {
                    Resource.ToXml(writer);
                }
            }
            else if (SourceType == ImageSourceTypes.Base64)
            {
                // Base64 text gets the same treatment: a script name becomes a binding, and
                // anything else is written as an attribute in binding-string form.
                if (scriptBinder.IsScriptDefined(this.Base64Image))
                {
                    scriptBinder.BindToProperty("Base64Image", this.Base64Image);
                }
                else
                {
                    writer.WriteAttributeString("Base64Image", ToXamlBindingString(this.Base64Image));
                }
            }

            ToXaml(writer, scriptBinder);

            // The enum is written as its member name and the bool as "True" or "False". Every
            // source type writes these five attributes, including Filename.
            writer.WriteAttributeString("ImageSourceType", this.SourceType.ToString());
            writer.WriteAttributeString("ImageOpacity", this.ImageOpacity.ToString());
            writer.WriteAttributeString("CornerRadius", this.CornerRadius.ToString());
            writer.WriteAttributeString("ImageStretch", this.ImageStretch.ToString());
            writer.WriteAttributeString("Filename", ToXamlBindingString(this.Filename));

            // This is the class's own WriteEndElement helper, not the writer's method, and it
            // closes the element opened at the start.
            WriteEndElement(writer);
        }
    }
}
