/*
 * Lets a grid's columns and rows be written as one string, such as "Auto, 2*, 50:100:300", instead
 * of separate definition elements. Each setter parses the string with ParseLengths into min, value
 * and max, then rebuilds the definition collection. Each getter writes the collection back in the
 * same comma-separated form. DynamicRows is a dependency property whose change callback feeds
 * Rows, so row layout can come from a binding or a style.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
	/// <summary>
	/// Provides extended options for the grid control. 
	/// </summary>
	public class ExtendedGrid : Grid
	{


		/// <summary>
		/// Gets or sets the columns. 
		/// </summary>
		public string Columns
		{
			// Each column is written as its width, or as "min:width:max" when it has a finite
			// maximum; a minimum is written only together with such a maximum. Example: width 2*,
			// MinWidth 50, MaxWidth 200 gives "50:2*:200".
			get
			{
				StringBuilder columns = new StringBuilder();
				for (int i = 0; i < ColumnDefinitions.Count; i++)
				{
					ColumnDefinition column = ColumnDefinitions[i];
					// MaxWidth defaults to positive infinity, which is above zero, so this branch
					// also runs for default limits, and then hasMax leaves only the width.
					if (column.MinWidth > 0 || column.MaxWidth > 0)
					{
						bool hasMax = column.MaxWidth > 0 && !Double.IsInfinity(column.MaxWidth);
						if (hasMax)
						{
							columns.Append(column.MinWidth.ToString()).Append(":");
						}

						columns.Append(column.Width.ToString());

						if (hasMax)
						{
							columns.Append(":").Append(column.MaxWidth.ToString());
						}
					}
					else
					{
						columns.Append(column.Width.ToString());
					}
					

					if (i + 1 < ColumnDefinitions.Count)
					{
						columns.Append(",");
					}
				}

				return columns.ToString();
			}
			set
			{
				// Parsing runs before Clear, so a string that fails to parse throws
				// InvalidOperationException and leaves the existing columns in place.
				var lengths = ParseLengths(value);
				var definitions = ColumnDefinitions;
				definitions.Clear();
				for (int i = 0; i < lengths.Count; ++i)
				{
					ColumnDefinition column = new ColumnDefinition();
					ExtendedGridLength length = lengths[i];
					column.Width = length.Value;
					// A zero min or max, as from an entry without colons, is skipped, which keeps
					// the WPF defaults of zero and infinity.
					if (length.Min > 0)
					{
						column.MinWidth = length.Min;
					}

					if (length.Max > 0)
					{
						column.MaxWidth = length.Max;
					}
					
					definitions.Add(column);
				}
			}
		}

		/// <summary>
		/// Gets or sets the rows. 
		/// </summary>
		public string Rows
		{
			get
			{
				StringBuilder rows = new StringBuilder();
				for (int i = 0; i < RowDefinitions.Count; i++)
				{
					RowDefinition row = RowDefinitions[i];
				
					if (row.MinHeight > 0 || row.MaxHeight > 0)
					{
						bool hasMax = row.MaxHeight > 0 && !Double.IsInfinity(row.MaxHeight);
						if (hasMax)
						{
							rows.Append(row.MinHeight.ToString()).Append(":");
						}

						rows.Append(row.Height.ToString());

						if (hasMax)
						{
							rows.Append(":").Append(row.MaxHeight.ToString());
						}
					}
					else
					{
						rows.Append(row.Height.ToString());
					}

					if (i + 1 < RowDefinitions.Count)
					{
						rows.Append(",");
					}
				}

				return rows.ToString();
			}
			// Same order as the Columns setter: parse first, then clear and add one row per parsed
			// entry.
			set
			{
				var lengths = ParseLengths(value);
				var definitions = RowDefinitions;
				definitions.Clear();
				for (int i = 0; i < lengths.Count; ++i)
				{
					RowDefinition row = new RowDefinition();
					ExtendedGridLength length = lengths[i];
					row.Height = lengths[i].Value;
					
					if (length.Min > 0)
					{
						row.MinHeight = length.Min;
					}
					if (length.Max > 0)
					{
						row.MaxHeight = length.Max;
					}
					
					definitions.Add(row);
				}
			}
		}
		/// <summary>
		/// Rows is a plain property and cannot be a binding target, so this property carries the
		/// bindable value. The callback does not run for the default empty string, so an unset
		/// value leaves the rows alone.
		/// </summary>
		public static readonly DependencyProperty DynamicRowsProperty = DependencyProperty.Register("DynamicRows", typeof(string), typeof(ExtendedGrid), new PropertyMetadata(string.Empty, OnDynamicRowsPropertyChanged));

		/// <summary>
		/// Gets or sets the rows. 
		/// </summary>
		public string DynamicRows
		{
			get => (string)GetValue(DynamicRowsProperty);
			set => SetValue(DynamicRowsProperty, value);
		}

		/// <summary>
		/// Applies the new string through Rows, then asks for a new measure pass so the changed
		/// rows get laid out.
		/// </summary>
		private static void OnDynamicRowsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ExtendedGrid).Rows = (string)e.NewValue;
			(d as ExtendedGrid).InvalidateMeasure();
		}

		/// <summary>
		/// Represents an extended grid length instance.
		/// </summary>
		[DebuggerDisplay("{Value} ({Min}, {Max})")]
		private struct ExtendedGridLength
		{
			/// <summary>
			/// The minimum.
			/// </summary>
			public double Min;

			/// <summary>
			/// The maximum.
			/// </summary>
			public double Max;

			/// <summary>
			/// The <see cref="GridLength"/> value.
			/// </summary>
			public GridLength Value;
		}

		/// <summary>
		/// Parses the length definitions.
		/// </summary>
		/// <param name="value">
		/// The value.
		/// </param>
		/// <returns>
		/// The list of parsed lengths.
		/// </returns>
		private static IList<ExtendedGridLength> ParseLengths(string value)
		{
			// Any failure, such as a null value reaching Trim or a bad number, comes out as one
			// InvalidOperationException. An empty string splits into a single empty token and so
			// yields one Auto entry.
			try
			{
				List<ExtendedGridLength> lengths = new List<ExtendedGridLength>();

				// Commas and spaces both separate entries, and spaces around a comma are part of
				// that one separator, so "Auto, *" yields two entries and "," two Auto entries.
				string[] tokens = Regex.Split(value.Trim(' '), " *, *| +");

				if (tokens != null && tokens.Length > 0)
				{
					foreach (string token in tokens)
					{
						ExtendedGridLength length = default(ExtendedGridLength);
						string val = token;
						// A token with a colon must split on ':' or ';' into exactly three parts,
						// min:value:max, with both limits parsed in the invariant culture; "50:*"
						// has two parts and throws.
						if (token.Contains(":"))
						{
							string[] extendedTokens = token.Split(new char[] { ':', ';' });
							if (extendedTokens.Length == 1)
							{
								val = extendedTokens[0];
							}
							else if (extendedTokens.Length == 3)
							{
								val = extendedTokens[1];
								length.Min = double.Parse(extendedTokens[0], System.Globalization.CultureInfo.InvariantCulture);
								length.Max = double.Parse(extendedTokens[2], System.Globalization.CultureInfo.InvariantCulture);
							}
							else
							{
								throw new InvalidOperationException("Grid length is not valid.");
							}
						}

						if (String.IsNullOrEmpty(val) || val.Equals("Auto", StringComparison.OrdinalIgnoreCase))
						{
							length.Value = GridLength.Auto;
						}
						else if (val.EndsWith("*", StringComparison.OrdinalIgnoreCase))
						{
							// A lone "*" is one star; otherwise the number before the star is the
							// factor, so "2.5*" gives 2.5 stars.
							if (val.Length == 1)
							{
								length.Value = new GridLength(1, GridUnitType.Star);
							}
							else
							{
								length.Value = new GridLength(
									double.Parse(val.Substring(0, val.Length - 1), CultureInfo.InvariantCulture),
									GridUnitType.Star);
							}
						}
						else
						{
							// Anything else must be a plain invariant-culture number and becomes
							// pixels: "120" gives 120 pixels, and "120px" throws.
							length.Value = new GridLength(double.Parse(val, CultureInfo.InvariantCulture), GridUnitType.Pixel);
						}
						lengths.Add(length);
					}
				}

				return lengths;	
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Unable to parse length definitions.", e);
			}
		}
	}
}
