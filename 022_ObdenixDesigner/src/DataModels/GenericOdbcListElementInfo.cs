using System.Data;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_odbc")]
    internal class GenericOdbcListElementInfo : OdbcListElementInfo
    {
        /// <summary>
        /// Without credentials it falls back to the element's own connection string, or an empty
        /// one. The statement is evaluated as script text before it runs, and at most the preview
        /// count of rows is returned.
        /// </summary>
        public override DataTable GetData(OdbcConnectionInfo credentialSet)
        {
            if (credentialSet == null)
            {
                return new GenericOdbcDataHelper().GetData(Connection?.ConnectionString ?? string.Empty, ScriptHelper.EvalText(Statement, null), SettingsHelper.ReadPreviewDataCount());
            }

            return new GenericOdbcDataHelper().GetData(credentialSet.ConnectionString ?? string.Empty, ScriptHelper.EvalText(Statement, null), SettingsHelper.ReadPreviewDataCount());
        }

        protected override object CloneOverride()
        {
            return new GenericOdbcListElementInfo();
        }
    }
}
