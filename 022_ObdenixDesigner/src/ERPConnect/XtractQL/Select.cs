using System.Collections.Specialized;

namespace ERPConnect.XtractQL
{
	/// <summary>
	///		Describes a Select command.
	/// </summary>
	public class Select : CriteriaList
	{
        /// <summary>
        ///     An enum for different types of Selects.
        /// </summary>
        public enum Types
		{
			/// <summary>
			///		Select from Query tables.
			/// </summary>
			Query,
            /// <summary>
            ///		Select from BW Query.
            /// </summary>
            QueryBW,
			/// <summary>
			///		Select from open data tables.
			/// </summary>
			Table,
			/// <summary>
			///		Select type is unknown.
			/// </summary>
			Unknown
		}

        /// <summary>
        ///     Type of the Select.
        /// </summary>
        public Types Type { get; set; }

		/// <summary>
		///     Top count of rows.
		/// </summary>
		public int Top { get; set; }

		/// <summary>
		///     Count of rows to skip from the output.
		/// </summary>
		public int Skip { get; set; }

		/// <summary>
		///     WHERE clause.
		/// </summary>
		public string WhereClause { get; set; }

		/// <summary>
		///     WHERE clause variables.
		/// </summary>
		public StringCollection WhereClauseVariables { get; set; }

		/// <summary>
		///     Fields.
		/// </summary>
		public StringCollection Fields { get; set; }

		/// <summary>
		///     Column name translations.
		/// </summary>
		public StringCollection FieldsAs { get; set; }

		/// <summary>
		///     Structure for supporting With-Options for Select
		/// </summary>
		public StringDictionary WithOptions { get; set; }

		/// <summary>
		///		Creates the <see cref="Select">Select</see> object.
		/// </summary>
		public Select()
		{
			// Unknown marks a select whose source kind has not been set yet; Top and Skip of 0 are
			// the starting values.
			Type = Types.Unknown;
			Top = 0;
			Skip = 0;
			WhereClause = string.Empty;
			// All collections start empty rather than null, so parsers can append fields, aliases
			// and where-clause variables directly.
			WhereClauseVariables = [];
			Fields = [];
			FieldsAs = [];
			WithOptions = new StringDictionary();
		}
	}
}
