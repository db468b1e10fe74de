/*
 * Oracle data element that reuses the ODBC list behavior and replaces only how data is fetched,
 * narrowing the inherited Connection to OracleConnectionInfo.
 */
using System.Data;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Common;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_oracle_server")]
class OracleListElementInfo : OdbcListElementInfo
{
    /// <summary>
    /// The getter gives null when the stored connection is not an Oracle one.
    /// </summary>
    [JsonIgnore]
    new OracleConnectionInfo Connection
    {
        get => base.Connection as OracleConnectionInfo;
        set => base.Connection = value;
    }

    /// <summary>
    /// Uses the connection string of the passed credential set when it is an Oracle one, and
    /// otherwise that of this element's own Connection. A missing connection gives an empty
    /// connection string.
    /// </summary>
    public override DataTable GetData(OdbcConnectionInfo credentialSet)
    {
        if (credentialSet is OracleConnectionInfo oracleInfo)
        {
            // Statement script is evaluated before it reaches the query.
            return new OracleDataHelper().GetData(oracleInfo?.ConnectionString ?? string.Empty, ScriptHelper.EvalText(Statement), -1);
        }

        return new OracleDataHelper().GetData(this.Connection?.ConnectionString ?? string.Empty, ScriptHelper.EvalText(Statement), -1);
    }

    #region Member

    protected override object CloneOverride()
    {
        return new OracleListElementInfo();
    } // CloneOverride

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<OracleListElementInfo>(c =>
        {
            // nothing to do, uses the same as OdbcListElementInfo
        }));
    } // CloneProperties

    #endregion
} // class OracleListElementInfo
