/*
 * Event arguments for an Edge1 data change, carrying the edge name, the names of the refreshed
 * columns and the new values in a string-keyed dictionary, with true passed for both base-class
 * flags.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;

namespace Obdenix.Runtime
{
    public class Edge1PropertyChangedEventArgs: DataElementPropertyChangedEventArgs
    {
        public string EdgeName { get; }

        public List<string> RefreshedColumns { get; }
        public Dictionary<string, object> NewData { get; }


        public Edge1PropertyChangedEventArgs(string propertyName, string edgeName, 
            List<string> refreshedColumns, Dictionary<string, object> newData)
            : base(propertyName, true, true)
        {
            EdgeName = edgeName;
            RefreshedColumns = refreshedColumns;
            NewData = newData;
        }
    }
}
