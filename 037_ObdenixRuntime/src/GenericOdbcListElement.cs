/*
 * Supplies the shared ODBC list logic with a fresh GenericOdbcDataHelper on each read and builds
 * instances from a GenericOdbcList XML element.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class GenericOdbcListElement : OdbcListElement
    {
        internal override OdbcDataHelper DataHelper
        {
            get { return new GenericOdbcDataHelper(); }
        }

        public static GenericOdbcListElement FromXml(XElement element)
        {
            return FromXml<GenericOdbcListElement>(new GenericOdbcListElement(), element, "GenericOdbcList");
        }
    }
}
