/*
 * Plain holder for the settings of a describe request. Type picks which kind of object is
 * described. Each group of string properties below belongs to one kind: table, query, BW query,
 * function, structure or report. Only Type is initialized, to Unknown; every string property
 * starts as null.
 */
namespace ERPConnect.XtractQL
{
    public class Describe
    {
        public enum Types
        {
            Table,
            TableCatalog,
            Query,
            QueryCatalog,
            QueryUserGroup,
            QueryBW,
            QueryBWCatalog,
            Function,
            FunctionCatalog,
            Structure,
            Report,
            ReportCatalog,
            Unknown
        }

        public Types Type { get; set; }
        public string Into { get; set; }

        /// <summary>
        /// Nothing here ties these groups to Type, so properties of several groups can be set at
        /// once.
        /// </summary>
        public string Table { get; set; }
        public string TableWhereOp { get; set; }
        public string TableWhereName { get; set; }

        public string Query { get; set; }
        public string QueryGet { get; set; }
        public string QueryWorkSpace { get; set; }
        public string QueryUserGroupOp { get; set; }
        public string QueryUserGroup { get; set; }
        public string QueryNameOp { get; set; }
        public string QueryName { get; set; }
        public string QueryBWNameOp { get; set; }
        public string QueryBWName { get; set; }
        public string QueryBWDimensionProperty { get; set; }

        public string Function { get; set; }
        public string FunctionGet { get; set; }
        public string FunctionTable { get; set; }
        public string FunctionName { get; set; }

        public string Structure { get; set; }

        public string Report { get; set; }
        public string ReportGet { get; set; }
        public string ReportName { get; set; }

        public Describe()
        {
            Type = Types.Unknown;
        }
    }
}
