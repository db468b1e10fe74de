using System.Collections.Generic;
using System.Collections.Specialized;

namespace ERPConnect.XtractQL
{
	/// <summary>
	///		Describes a Report command.
	/// </summary>
	public class Report : CriteriaList
	{
		/// <summary>
		///		Custom function.
		/// </summary>
		public string CustomFunction { get; set; }

		/// <summary>
		///		Use Batch Job
		/// </summary>
		public bool UseBatch { get; set; }

		/// <summary>
		///		BatchJob's Name.
		/// </summary>
		public string BatchJobName { get; set; }

		/// <summary>
		///		BatchJob's Destination.
		/// </summary>
		public string BatchJobDestination { get; set; }

		/// <summary>
		///		BatchJob's Timeout.
		/// </summary>
		public int BatchJobTimeout { get; set; }

		/// <summary>
		///         Determines whether or not Automatic Column Detection is used.
		/// </summary>
		public bool AutomaticColumnDetection { get; set; }

		/// <summary>
		///		The amount of live report rows per data row (needed with Automatic Column Detection).
		/// </summary>
		public int ReportRowsPerDataRow { get; set; }

		/// <summary>
		///		The width of the live report (needed with Automatic Column Detection).
		/// </summary>
		public int ReportWidth { get; set; }

		/// <summary>
		///		Amount of rows to skip at the bottom of the live report.
		/// </summary>
		public int SkipBottomRows { get; set; }

		/// <summary>
		///		Amount of rows to skip at the top of the live report.
		/// </summary>
		public int SkipTopRows { get; set; }

		/// <summary>
		///		Regular expression to skip rows.
		/// </summary>
		public string SkipRowsRegex { get; set; }

		/// <summary>
		///     Column pattern.
		/// </summary>
		public string PatternToFindHeader { get; set; }

		/// <summary>
		///     A <see cref="List{T}">List</see> of columns to scrape from the live report.
		/// </summary>
		public List<ReportColumn> Columns { get; set; }

		/// <summary>
		///     Structure for supporting With-Options for Report
		/// </summary>
		public StringDictionary WithOptions { get; set; }

		/// <summary>
		///		Creates the <see cref="Report">Report</see> object.
		/// </summary>
		public Report()
		{
			// These defaults apply when a query gives no value: batch job off with a 300 timeout,
			// automatic column detection on with one report row per data row and width 1024, and
			// no rows skipped.
			CustomFunction = string.Empty;
			UseBatch = false;
			BatchJobName = "Xtract";
			BatchJobDestination = "LOCL";
			BatchJobTimeout = 300;
			AutomaticColumnDetection = true;
			ReportRowsPerDataRow = 1;
			ReportWidth = 1024;
			SkipBottomRows = 0;
			SkipTopRows = 0;
			SkipRowsRegex = string.Empty;
			PatternToFindHeader = string.Empty;
			// Columns and WithOptions always start as empty collections so a parsed report never
			// has them null.
			Columns = new List<ReportColumn>();
			WithOptions      = new StringDictionary();
		}
	}
}
