/*
 * Plugs a fresh OracleDataHelper into the shared ODBC list reload and builds instances from an
 * OracleList XML element.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class OracleListElement : OdbcListElement
    {
        internal override OdbcDataHelper DataHelper
        {
            get { return new OracleDataHelper(); }
        }

        public static OracleListElement FromXml(XElement element)
        {
            return FromXml<OracleListElement>(new OracleListElement(), element, "OracleList");
        }
    }
}
