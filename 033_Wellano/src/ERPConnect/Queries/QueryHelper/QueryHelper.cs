using System;
using System.Data;
using System.Globalization;

namespace ERPConnect.Queries.QueryHelper
{
	/// <summary>Found queries: QueryName, UserGroup, DescriptionText.</summary>
	public class SearchResultQueryDataTable : DataTable
	{
		public SearchResultQueryDataTable()
			: base("SearchResultQuery")
		{
			Columns.Add("QueryName", typeof(string));
			Columns.Add("UserGroup", typeof(string));
			Columns.Add("DescriptionText", typeof(string));
		}
	}

	/// <summary>Found user groups: UserGroup, DescriptionText.</summary>
	public class SearchResultUserGroupsDataTable : DataTable
	{
		public SearchResultUserGroupsDataTable()
			: base("SearchResultUserGroups")
		{
			Columns.Add("UserGroup", typeof(string));
			Columns.Add("DescriptionText", typeof(string));
		}
	}

	/// <summary>Found variants: VariantName, DescriptionText.</summary>
	public class SearchResultVariantsDataTable : DataTable
	{
		public SearchResultVariantsDataTable()
			: base("SearchResultVariants")
		{
			Columns.Add("VariantName", typeof(string));
			Columns.Add("DescriptionText", typeof(string));
		}
	}

	/// <summary>
	/// Searches the ABAP query catalog of a work area: queries, user groups and the variants of a query.
	/// Name patterns take * as wildcard.
	/// </summary>
	public class QueryHelper
	{
		private readonly R3Connection connection;

		public QueryHelper(R3Connection connection)
		{
			this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		private static string Text(object value) => (Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty).Trim();

		/// <summary>Queries through RSAQ_REMOTE_QUERY_CATALOG.</summary>
		public SearchResultQueryDataTable SearchForQueries(WorkSpace workSpace, string userGroup, string queryName, string infoSet)
		{
			var function = this.connection.CreateFunction("RSAQ_REMOTE_QUERY_CATALOG");
			function.Exports["WORKSPACE"].ParamValue = Query.WorkSpaceCode(workSpace);
			function.Exports["GENERIC_USERGROUP"].ParamValue = userGroup ?? "*";
			function.Exports["GENERIC_QUERYNAME"].ParamValue = queryName ?? "*";
			function.Exports["GENERIC_INFOSET"].ParamValue = infoSet ?? "*";
			function.Execute();
			var result = new SearchResultQueryDataTable();
			foreach (var row in function.Tables["QUERYCATALOG"].Rows)
			{
				result.Rows.Add(Text(row["QUERY"]), Text(row["NUM"]), Text(row["QTEXT"]));
			}

			return result;
		}

		/// <summary>User groups through RSAQ_REMOTE_USERGROUP_CATALOG.</summary>
		public SearchResultUserGroupsDataTable SearchForUserGroups(WorkSpace workSpace, string userGroup)
		{
			var function = this.connection.CreateFunction("RSAQ_REMOTE_USERGROUP_CATALOG");
			function.Exports["WORKSPACE"].ParamValue = Query.WorkSpaceCode(workSpace);
			function.Exports["GENERIC_USERGROUP"].ParamValue = userGroup ?? "*";
			function.Execute();
			var result = new SearchResultUserGroupsDataTable();
			foreach (var row in function.Tables["USERGROUPCATALOG"].Rows)
			{
				result.Rows.Add(Text(row["NUM"]), Text(row["TEXT"]));
			}

			return result;
		}

		/// <summary>
		/// The report name SAP generates for a query: AQ, the area (ZZ for the global area, else the client),
		/// the user group padded with = to 12 and the query padded with = to 14.
		/// </summary>
		internal static string ReportName(WorkSpace workSpace, string client, string userGroup, string queryName)
			=> "AQ" + (workSpace == WorkSpace.Global ? "ZZ" : client ?? string.Empty) + (userGroup ?? string.Empty).PadRight(12, '=') + (queryName ?? string.Empty).PadRight(14, '=');

		/// <summary>Variants of the query's report, read from VARIT in the connection's language.</summary>
		public SearchResultVariantsDataTable SearchForVariants(WorkSpace workSpace, string userGroup, string queryName)
		{
			var reader = new Utils.ReadTable(this.connection) { TableName = "VARIT" };
			reader.AddField("VARIANT");
			reader.AddField("VTEXT");
			reader.WhereClause = "REPORT = '" + ReportName(workSpace, this.connection.Client, userGroup, queryName).Replace("'", "''") + "' AND LANGU = '" + this.connection.Language.Replace("'", "''") + "'";
			reader.Run();
			var result = new SearchResultVariantsDataTable();
			foreach (DataRow row in reader.Result.Rows)
			{
				result.Rows.Add(Text(row[0]), Text(row[1]));
			}

			return result;
		}
	}
}
