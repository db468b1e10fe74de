/*
 * Display items for the source selector's pickers: a data source, and the columns of a list data
 * source.
 */
using System.Collections.Generic;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Views.Data.ObdenixHUBDataFilter
{
    public class DataSourceBinding
    {
        /// <summary>
        /// For list sources, DataType stays at its default value; the column's type is used
        /// instead.
        /// </summary>
        public bool IsListType { get; set; }
        public string Name { get; set; }
        public DataElementInfoTypes DataType { get; set; }
        /// <summary>
        /// Null until the selector first loads this list source's columns, then kept as a cache.
        /// </summary>
        public List<DataSourceColumnBinding> Columns { get; set; }
    }
   
    public class DataSourceColumnBinding
    {
        public string Name { get; set; }
        public DataElementInfoTypes DataType { get; set; }
    }
}
