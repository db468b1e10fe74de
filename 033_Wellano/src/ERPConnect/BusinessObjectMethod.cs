using System;

namespace ERPConnect
{
    /// <summary>
    /// A BAPI: the method of a business object, called through the function module that implements it.
    /// </summary>
    public class BusinessObjectMethod : RFCFunction
    {
        private BusinessObjectMethod(IR3Connection connection, string functionName)
            : base(connection, functionName)
        {
        }

        public string BusinessObjectName { get; private set; }

        public string MethodName { get; private set; }

        /// <summary>
        /// Finds the implementing function module through SWO_QUERY_API_METHODS and reads its interface.
        /// </summary>
        internal static BusinessObjectMethod CreateFromDataDictionary(R3Connection connection, string businessObjectName, string methodName)
        {
            if (string.IsNullOrWhiteSpace(businessObjectName)) { throw new ArgumentException("cannot be null or empty", nameof(businessObjectName)); }
            if (string.IsNullOrWhiteSpace(methodName)) { throw new ArgumentException("cannot be null or empty", nameof(methodName)); }

            var query = connection.CreateFunction("SWO_QUERY_API_METHODS");
            query.Exports["OBJTYPE"].ParamValue = businessObjectName.Trim().ToUpperInvariant();
            query.Exports["METHOD"].ParamValue = methodName.Trim().ToUpperInvariant();
            query.Execute();

            var methods = query.Tables["API_METHODS"];
            if (0 == methods.RowCount)
            {
                throw new ERPException("Method " + methodName + " of business object " + businessObjectName + " not found");
            }

            var bapi = new BusinessObjectMethod(connection, ((string)methods[0, "FUNCTION"]).Trim())
            {
                BusinessObjectName = businessObjectName.Trim().ToUpperInvariant(),
                MethodName = methodName.Trim().ToUpperInvariant(),
            };
            bapi.RetrieveMetadata();
            return bapi;
        }
    }
}
