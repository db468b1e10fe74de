/*
 * Extends Grid so that column and row definitions can be read and written as comma-separated text.
 * Each entry is a GridLength such as "Auto", "2*" or "100", optionally wrapped as
 * "min:length:max". The Columns and Rows setters parse through ParseLengths and rebuild the
 * definition collections, and their getters write the same format back. DynamicRows is a
 * dependency property whose change callback assigns Rows and invalidates measure, so row layout
 * can follow a bound value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    internal class ExtendedGrid : Grid
    {
        public string Columns
        {
            // An entry gets the min:length:max form only when the maximum is positive and finite;
            // otherwise only the length is written, and a minimum on its own is dropped. Because
            // MaxWidth defaults to infinity, an untouched column also enters the first branch and
            // writes only its width. Example: MinWidth 50, Width 2* and MaxWidth 300 give
            // "50:2*:300".
            get
            {
                var sb = new StringBuilder();
                for (var i = 0; i < ColumnDefinitions.Count; i++)
                {
                    var colDef = ColumnDefinitions[i];
                    if (colDef.MinWidth > 0 || colDef.MaxWidth > 0)
                    {
                        var maxValSpecified = colDef.MaxWidth > 0 &&
                                              !double.IsInfinity(colDef.MaxWidth);
                        if (maxValSpecified)
                        {
                            sb.Append(colDef.MinWidth).Append(":");
                        }
                        sb.Append(colDef.Width);
                        if (maxValSpecified)
                        {
                            sb.Append(":").Append(colDef.MaxWidth);
                        }
                    }
                    else
                    {
                        sb.Append(ColumnDefinitions[i].Width);
                    }
                    if (i + 1 < ColumnDefinitions.Count)
                    {
                        sb.Append(",");
                    }
                }
                return sb.ToString();
            }
            set
            {
                // ParseLengths runs before Clear, so text that fails to parse throws and leaves
                // the existing columns in place.
                var lengths = ParseLengths(value);
                var colDefs = ColumnDefinitions;
                colDefs.Clear();
                for (var i = 0; i < lengths.Count; i++)
                {
                    var colDef = new ColumnDefinition();

                    var l = lengths[i];
                    colDef.Width = l.Value;
                    // A Min or Max of zero means unset, so the column keeps its default for that
                    // limit.
                    if (l.Min > 0)
                    {
                        colDef.MinWidth = l.Min;
                    }
                    if (l.Max > 0)
                    {
                        colDef.MaxWidth = l.Max;
                    }

                    colDefs.Add(colDef);
                }
            }
        }

        public string Rows
        {
            // Follows the same format and rules as Columns, applied to heights.
            get
            {
                var sb = new StringBuilder();
                for (var i = 0; i < RowDefinitions.Count; i++)
                {
                    var rowDef = RowDefinitions[i];
                    if (rowDef.MinHeight > 0 || rowDef.MaxHeight > 0)
                    {
                        var maxValSpecified = rowDef.MaxHeight > 0 && !double.IsInfinity(rowDef.MaxHeight);
                        if (maxValSpecified)
                        {
                            sb.Append(rowDef.MinHeight).Append(":");
                        }
                        sb.Append(rowDef.Height);
                        if (maxValSpecified)
                        {
                            sb.Append(":").Append(rowDef.MaxHeight);
                        }
                    }
                    else
                    {
                        sb.Append(RowDefinitions[i].Height);
                    }
                    if (i + 1 < RowDefinitions.Count)
                    {
                        sb.Append(",");
                    }
                }
                return sb.ToString();
            }
            set
            {
                // As with Columns, a parse failure throws before the rows are cleared.
                var lengths = ParseLengths(value);
                var rowDefs = RowDefinitions;
                rowDefs.Clear();
                for (var i = 0; i < lengths.Count; i++)
                {
                    var rowDef = new RowDefinition();
                    var l = lengths[i];
                    rowDef.Height = lengths[i].Value;
                    if (l.Min > 0)
                    {
                        rowDef.MinHeight = l.Min;
                    }
                    if (l.Max > 0)
                    {
                        rowDef.MaxHeight = l.Max;
                    }
                    rowDefs.Add(rowDef);
                }
            }
        }

        public static readonly DependencyProperty DynamicRowsProperty = DependencyProperty.Register(
            "DynamicRows", typeof(string), typeof(ExtendedGrid), new PropertyMetadata(OnDynamicRowsPropertyChanged));

        public string DynamicRows
        {
            get { return (string)GetValue(DynamicRowsProperty); }
            set { SetValue(DynamicRowsProperty, value); }
        }

        /// <summary>
        /// The new text goes through Rows, and measure is then invalidated so the grid lays out the
        /// rebuilt rows.
        /// </summary>
        private static void OnDynamicRowsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedGrid)d).Rows = (string)e.NewValue;
            ((ExtendedGrid)d).InvalidateMeasure();
        }

        /// <summary>
        /// Every failure, including a bad number or a null value, comes out as
        /// InvalidOperationException with the original exception as InnerException.
        /// </summary>
        private static IList<ExtendedGridLength> ParseLengths(string value)
        {
            try
            {
                var lengths = new List<ExtendedGridLength>();
                // Splitting on both comma and space turns each empty piece into an Auto entry.
                // Example: "Auto, *" splits into "Auto", "" and "*", giving three definitions.
                var lengthStrs = value.Split(',', ' ');
                if (lengthStrs != null && lengthStrs.Length > 0)
                {
                    foreach (var ls in lengthStrs)
                    {
                        var l = new ExtendedGridLength();
                        var GridLengthStr = ls;
                        if (ls.Contains(":"))
                        {
                            // A piece that holds ':' splits into at least two parts, and only
                            // exactly three parts are accepted, read as min, length and max.
                            // Example: "50:2*:300" gives Min 50, Max 300 and a length of 2*, while
                            // "50:2*" throws.
                            var parts = ls.Split(':', ';');
                            if (parts.Length == 1)
                            {
                                GridLengthStr = parts[0];
                            }
                            else if (parts.Length == 3)
                            {
                                GridLengthStr = parts[1];
                                l.Min = double.Parse(parts[0], CultureInfo.InvariantCulture);
                                l.Max = double.Parse(parts[2], CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                throw new InvalidOperationException(ResourcesHelper.GetValue("ExtendedGrid_GridLengthIsNotValid_"));
                            }
                        }

                        // Empty text, or Auto in any letter case, gives Auto. A trailing * gives
                        // star units, where a bare * means 1* and "2.5*" means 2.5 star. Anything
                        // else is read as pixels. Numbers are parsed with invariant culture, so
                        // the decimal separator is a dot.
                        if (string.IsNullOrEmpty(GridLengthStr) || GridLengthStr.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                        {
                            l.Value = new GridLength(0, GridUnitType.Auto);
                        }
                        else if (GridLengthStr.EndsWith("*", StringComparison.OrdinalIgnoreCase))
                        {
                            if (GridLengthStr.Length == 1)
                            {
                                l.Value = new GridLength(1, GridUnitType.Star);
                            }
                            else
                            {
                                l.Value = new GridLength(double.Parse(GridLengthStr.Substring(0, GridLengthStr.Length - 1),
                                    CultureInfo.InvariantCulture), GridUnitType.Star);
                            }
                        }
                        else
                        {
                            l.Value = new GridLength(double.Parse(GridLengthStr,
                                CultureInfo.InvariantCulture), GridUnitType.Pixel);
                        }

                        lengths.Add(l);
                    }
                }

                return lengths;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("ExtendedGrid_UnableToParseLengthDefinitions_"), ex);
            }
        }

        /// <summary>
        /// Min and Max stay 0 unless given, and the setters read 0 as no limit.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Value} ({Min}, {Max})")]
        private struct ExtendedGridLength
        {
            public double Min;
            public double Max;
            public GridLength Value;
        }
    }
}
