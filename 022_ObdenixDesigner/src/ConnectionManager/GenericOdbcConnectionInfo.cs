/*
 * An ODBC connection type that adds no fields of its own. Its clone overrides only ensure that a
 * copy keeps the GenericOdbcConnectionInfo runtime type, and all copying is left to
 * OdbcConnectionInfo.CloneProperties.
 */
using Obdenix.Designer.ConnectionManager;
using System.ComponentModel;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.ConnectionManager;
using Newtonsoft.Json;
using Obdenix.Designer.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("ODBC")]
    [DisplayIcon("pb_datasource_odbc")]
    [AssociatedDialog(typeof(EditOdbcConnectionInfo))]
    internal class GenericOdbcConnectionInfo : OdbcConnectionInfo
    {
        protected override object CloneOverride()
        {
            return new GenericOdbcConnectionInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // No field of this type needs copying, so the action is empty and the clone goes
            // straight on to the base.
            return base.CloneProperties(clone.As<GenericOdbcConnectionInfo>(c => 
            {
            }));
        }      
    }
}
