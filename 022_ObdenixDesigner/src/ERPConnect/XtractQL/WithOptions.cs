using System.Collections.Generic;
using System.Linq;

namespace ERPConnect.XtractQL
{
    /// <summary>
    /// Static class to Combine all existing keys of a WithOption. For easier handling in SAPParserHelper.cs
    /// </summary>
    public static class WithOptions
    {
        /// <summary>
        /// Merges various string collections received as parameters into one string collection.
        /// </summary>
        /// <param name="keyNameArrays"></param>
        /// <returns></returns>
        public static string[] Combine(params object[] keyNameArrays)
        {
            var list = new List<string>();
            foreach (var keyNameArray in keyNameArrays)
            {
                // Arguments that are not string arrays, including null, are ignored rather than
                // throwing.
                if (keyNameArray is string[])
                {
                    var array = keyNameArray as string[];
                    if (array != null) list.AddRange(array);
                }
            }
            // Order and duplicates are kept, e.g. Combine(["A","B"], ["B"]) yields A, B, B.
            return list.ToArray();
        }

        /// <summary>
        /// keyNameArray which contains all existing keyNames for CustomFunctionName
        /// </summary>
        public static string[] CustomFunctionKeyNames { get; set; } = [ "CUSTOMFUNCTION", "CUSTOMFUNCTIONNAME" ];

        /// <summary>
        /// keyNameArray which contains all existing keyNames for UseBatch
        /// </summary>
        public static string[] UseBatchKeyNames { get; set; } = [ "USEBATCH" ];
        /// <summary>
        /// keyNameArray which contains all existing keyNames for SkipTopRows
        /// </summary>
        public static string[] SkipTopRowsKeyNames { get; set; } = [ "SKIPTOPROWS" ];

        /// <summary>
        /// keyNameArray which contains all existing keyNames for ExternalRepresentation
        /// </summary>
        public static string[] ExternalRepresentationKeyNames { get; set; } = [ "EXTERNALREPRESENTATION" ];
    }
}
