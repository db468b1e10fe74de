/*
 * Models a list element that reads an entity set from an SAP system, with an XQL statement that
 * may reference other data elements. Reference checks, lookups and renames all work on the
 * XqlStatement text through BindingHelper. CreateODataQueryUrl builds an OData query from a
 * gateway connection's address, the entity set and the element's columns.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;
using System.Xml;
using System.Text;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
	[DisplayIcon("pb_datasource_sap")]
    internal class SapListElementInfo : ReloadableListElementInfo
    {
        private string? _entitySet;
        private string? _xqlStatement;

        /// <summary>
        /// Assigning null stores an empty string, for both the entity set and the statement.
        /// </summary>
        public string? EntitySet { get => _entitySet; set => SetProperty(value ?? string.Empty, ref _entitySet); }
		public string? XqlStatement { get => _xqlStatement; set => SetProperty(value ?? string.Empty, ref _xqlStatement); }

        [JsonIgnore]
        public SapConnectionInfo? Connection { get => base.Connection as SapConnectionInfo; set => base.Connection = value; }

        public SapListElementInfo()
			: this(null)
		{
		}

		public SapListElementInfo(string? name)
			: base(name)
		{
			// The element is offered only under the Enterprise and Community licenses.
			Licenses = new[] { License.Enterprise, License.Community };
		}

		protected override object CloneOverride()
		{
			return new SapListElementInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<SapListElementInfo>(c =>
			{
				c.EntitySet = EntitySet;
				c.XqlStatement = XqlStatement;
            }));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);
		}

		/// <summary>
		/// Check if the element is used any element-bound datasource
		/// </summary>
		public override bool IsDataElementUsed(DataElementInfo element)
		{
            // Only the XQL statement is searched, and the base check is not consulted.
            return BindingHelper.ContainsElementNameInParameterizedText(XqlStatement, element.Name);
		}
		/// <summary>
		/// Get a list of all used element-bound datasources
		/// </summary>
		public override IList<string> GetDataElementReferences()
        {
			return BindingHelper.GetDataElementReferencesInParameterizedText(XqlStatement);
        }
		/// <summary>
		/// Update element bound datasources if the name of the referenced element changes
		/// </summary>
		public override void UpdateDataElementReferences(string oldName, string newName)
		{
			// XqlStatement is reassigned only when the helper reports that a rename was made.
			if (BindingHelper.TryUpdateElementNameInParameterizedText(XqlStatement, oldName, newName, out string? updatedBinding))
				XqlStatement = updatedBinding;
		}

		protected override void WriteXmlElements(XmlTextWriter writer)
		{
			base.WriteXmlElements(writer);

			writer.WriteElementString("EntitySet", EntitySet);
			writer.WriteElementString("XqlStatement", XqlStatement);
		}

		public string CreateODataQueryUrl()
		{
			StringBuilder sb = new StringBuilder();
			// Only a gateway connection supplies a base address, trimmed of whitespace and
			// trailing slashes; otherwise the URL starts at the slash before the entity set.
			if (Connection is SapGatewayConnectionInfo conn)
			{
				sb.Append(conn.Uri.Trim().TrimEnd('/'));
			}
			else
			{
				sb.Append(string.Empty);
			}
			
			sb.Append("/").Append(EntitySet).Append("/").Append("?");

			StringBuilder fields = new StringBuilder();
			// Column names are joined with commas, e.g. base "svc", entity set "Orders" and
			// columns Id and Name give "svc/Orders/?$select=Id,Name"; with no columns the $select
			// value is empty.
			foreach (var c in Columns)
			{
				fields.Append(c.Name).Append(",");
			}

			sb.Append("$select=").Append(fields.ToString().TrimEnd(','));

			// The whole string is escaped once at the end, so characters such as spaces in names
			// are percent-encoded.
			return Uri.EscapeUriString(sb.ToString());
		}
	}
}
