/*
 * Describes a reloadable list whose rows come from a SQL Server query. The SQL text is its only
 * own setting, and the connection is a typed view of the base connection. Data-element references
 * are looked up and renamed inside that SQL text through BindingHelper. Cloning, validation and
 * XML output extend the base versions, and the SQL element is written last.
 */
using System.Collections.Generic;
using Obdenix.Designer.Controls;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ConnectionManager;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_sql_server")]
    class SqlServerNativeListElementInfo : ReloadableListElementInfo
    {
        #region Properties

        private string _sql;
        public string SQL
        {
            get => _sql;
            set => SetProperty(value, ref _sql, nameof(SQL));
        }

        [JsonIgnore]
        public SqlServerConnectionInfo Connection
        {
            // The as cast yields null when the base connection is not a SqlServerConnectionInfo.
            // JsonIgnore keeps this typed alias out of JSON, since the value itself lives in
            // base.Connection.
            get => base.Connection as SqlServerConnectionInfo;
            set => base.Connection = value;
        }

        #endregion

        public SqlServerNativeListElementInfo() : this(null) { }

        public SqlServerNativeListElementInfo(string name) : base(name)
        {
            // Basic is not in this list, unlike the time and webpage elements.
            Licenses = new[] { License.Professional, License.Enterprise, License.Community };
        }

        #region ICloneable
        protected override object CloneOverride()
        {
            return new SqlServerNativeListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SqlServerNativeListElementInfo>(c =>
            {
                c.SQL = SQL;
            }));
        }
        #endregion

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        #region IHasDataSourceReferences
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // element must not be null, because its Name is read here.
            return BindingHelper.ContainsElementNameInParameterizedText(SQL, element.Name);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferencesInParameterizedText(SQL);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // SQL is reassigned only when a name was actually replaced, so text without the old
            // name raises no property change.
            if (BindingHelper.TryUpdateElementNameInParameterizedText(SQL, oldName, newName, out string updatedTextValue))
            {
                SQL = updatedTextValue;
            }
        }
        #endregion

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString("SQL", SQL);
        }
    }
}
