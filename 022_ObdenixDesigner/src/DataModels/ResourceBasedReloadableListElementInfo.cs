/*
 * Models a reloadable list element whose data comes from a resource, held either as a shared
 * project resource referenced by ID or as a local ResourceInfo without an ID. The getter resolves
 * a stored ID against the current project package on each access, and the setter keeps only one of
 * the two fields in use.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.JSON;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
	class ResourceBasedReloadableListElementInfo : ReloadableListElementInfo
	{
		private ResourceInfo? _resource;
		private string? _resourceId;

		[JsonConverter(typeof(SharedResourceInfoJsonConverter))]
		public ResourceInfo? Resource
		{
			get => !string.IsNullOrEmpty(_resourceId) ? ObdenixProject.Package?.Resources?.GetById(_resourceId) : _resource;
			set
			{
				// The value must not be null. A resource with an empty ID is kept locally and the
				// stored ID cleared; otherwise the local copy is dropped and only the ID is kept.
				if (string.IsNullOrEmpty(value!.ID))
				{
					_resourceId = string.Empty;
					base.SetProperty(value, ref _resource, "Resource", true);
				}
				else 
				{
					_resource = null;
					base.SetProperty(value.ID, ref _resourceId, "Resource");
				}
			}
		}

		public ResourceBasedReloadableListElementInfo()
			: this(null)
		{
		}

		public ResourceBasedReloadableListElementInfo(string? name)
			: base(name)
		{
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<ResourceBasedReloadableListElementInfo>(c =>
			{
				// The local resource is cloned, while the ID is copied, so both elements resolve
				// to the same shared resource.
				c._resource = (ResourceInfo?)_resource?.Clone();
				c._resourceId = _resourceId;

			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);

			// Resource is also null when an ID is stored but no package or resource collection is
			// loaded.
			if (Resource == null)
				messages.AddError(ResourcesHelper.GetValue("ResourceBasedReloadableListElementInfo_ResourceIsInvalid_"));
		}

		protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
		{
			base.WriteXmlAttributesForStartElement(writer);

			// The flag is set only around the resource's serialization and reset to false
			// afterwards.
			ObjectContext.Set("IsResourceBasedReloadableListElement", true);
			Resource?.ToXml(writer);
			ObjectContext.Set("IsResourceBasedReloadableListElement", false);
		}
	}
}
