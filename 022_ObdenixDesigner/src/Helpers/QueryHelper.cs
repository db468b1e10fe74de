/*
 * Helpers for query list elements of the loaded project: a recursive cycle check over the query
 * sources each query references, a script run that returns only the items a query produces, and
 * converters that turn those items into a DataTable or CSV lines. The cycle check and GetOnlyItems
 * both read ObdenixProject.Package. ToDataTable and ToCsv use the same row cap rule, and the
 * SimplifyQueryListName overloads shorten parameterised names to a '#P' marker.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Obdenix.Designer.Helpers
{
    internal static class QueryHelper
    {
        public static Boolean ContainsCircularReferences(QueryListElementInfo query, Boolean startNextLevel = false, String querySourceToFind = null)
        {
            return ContainsCircularReferences(query, startNextLevel, querySourceToFind, new HashSet<String>());
        }

        private static Boolean ContainsCircularReferences(QueryListElementInfo query, Boolean startNextLevel, String querySourceToFind, HashSet<String> visited)
        {
            // Add returns false for a name already seen, so each query is expanded once and a loop
            // that never reaches the target still ends.
            if (query != null && visited.Add(query.Name))
            {
                DataElementInfoCollection allElements = ObdenixProject.Package.Data.Elements;

                var referencedQuerySources = query?.GetReferencedQuerySources() ?? Array.Empty<String>();
                // The target is the starting query's name, passed down after the first level. For
                // A referencing B and B referencing A, the call for B gets target A, finds A among
                // its sources and returns true. With startNextLevel true, the first level skips
                // this direct test.
                if (querySourceToFind != null && !startNextLevel && referencedQuerySources.Contains(querySourceToFind)) return true;

                foreach (String referencedQuerySource in referencedQuerySources)
                {
                    // A referenced element that is not a query list becomes null through the cast
                    // and yields false.
                    if (ContainsCircularReferences(allElements[referencedQuerySource] as QueryListElementInfo, false, querySourceToFind ?? query.Name, visited))
                        return true;
                }
            }
            return false;
        }

        public static ObjectElementInfoCollection GetOnlyItems(QueryListElementInfo query, Dictionary<String, Object> parameters, QueryListElementAppliedStepInfo untilAppliedStep = null, Boolean excludeUntilAppliedStep = false)
        {
            // ThrowIfNull sits inside the try, so any failure from the guard, the script build or
            // the evaluation comes back as null rather than an exception.
            try
            {
                query.ThrowIfNull(nameof(query));
                query.AddParameters();

                var scripts = query.CreateScriptsUntilAppliedStep(untilAppliedStep, excludeUntilAppliedStep);
                String functionName = scripts.Item1;
                String functionBody = scripts.Item2;
                List<String> includedScripts = scripts.Item3;

                PackageInfo package = ObdenixProject.Package;
                // The script sees the result of Clone under the global name Data, not the
                // package's own Data object.
                DataInfo dataForScripting = package.Data.Clone() as DataInfo;

                Dictionary<String, Object> parameterValues = query.Parameters.GetFinalValues(parameters, true);
                QueryListElementExecutionContext executionContext = new QueryListElementExecutionContext(query.Name, parameterValues);
                // The items collected on this context during EvalFunction are what the method
                // returns.
                executionContext.GetOnlyItems = true;

                List<String> scriptsToExecute = new List<String>();

                ScriptEvaluator evaluator = new ScriptEvaluator().Initialize(interpreter =>
                {
                    interpreter.AddToGlobals("Data", new MainUserData(dataForScripting));
                });

                scriptsToExecute.AddRange(includedScripts);
                scriptsToExecute.ForEach(s => evaluator.AddScript(s));

                evaluator.EvalFunction(functionBody, functionName, false, null, new QueryListElementUserData(query), executionContext);

                return executionContext.Items;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static DataTable ToDataTable(ListElementColumnInfoCollection columns, ObjectElementInfoCollection items, Boolean onlyStringColumns = true, Int32 maxRows = -1)
        {
            // With null or empty columns the result is a table named RESULT with no columns and no
            // rows, whatever the items hold.
            DataTable dataTable = new DataTable("RESULT");

            if (columns != null && columns.Count > 0)
            {
                dataTable.BeginInit();

                for (Int32 i = 0; i < columns.Count; i++)
                {
                    ListElementColumnInfo column = columns[i];
                    // Typed columns are made only when onlyStringColumns is false; otherwise, and
                    // for any other data type, adding by name alone creates a String column.
                    if (!onlyStringColumns && column.DataType == DataElementInfoTypes.Number)
                        dataTable.Columns.Add(column.Name, typeof(Double));
                    else if (!onlyStringColumns && column.DataType == DataElementInfoTypes.Boolean)
                        dataTable.Columns.Add(column.Name, typeof(Boolean));
                    else
                        dataTable.Columns.Add(column.Name);
                }

                if (items != null && items.Count > 0)
                {
                    // Row cap: 0 means 200 rows and a negative value means no cap, so maxRows 0
                    // over 500 items yields the first 200.
                    if (maxRows == 0) maxRows = 200;
                    else if (maxRows < 0) maxRows = Int32.MaxValue;

                    for (Int32 i = 0; i < items.Count; i++)
                    {
                        ObjectElementInfo item = items[i];
                        if (i >= maxRows) break;

                        DataRow row = dataTable.NewRow();

                        foreach (ListElementColumnInfo column in columns)
                            row[column.Name] = item.Properties[column.Name]?.Value ?? DBNull.Value;

                        dataTable.Rows.Add(row);
                    }
                }

                dataTable.EndInit();
            }

            return dataTable;
        }
        public static IList<String> ToCsv(ListElementColumnInfoCollection columns, ObjectElementInfoCollection items, Int32 maxRows = -1)
        {
            List<String> lines = new List<String>();
            if (columns != null && columns.Count > 0)
            {
                StringBuilder csvLine = new StringBuilder();
                for (Int32 i = 0; i < columns.Count; i++)
                {
                    ListElementColumnInfo column = columns[i];
                    csvLine.Append(column.Name).Append(",");
                }
                // The header joins column names with commas, and TrimEnd drops the trailing
                // separator.
                lines.Add(csvLine.ToString().TrimEnd(','));

                if (items != null && items.Count > 0)
                {
                    if (maxRows == 0) maxRows = 200;
                    else if (maxRows < 0) maxRows = Int32.MaxValue;

                    for (Int32 i = 0; i < items.Count; i++)
                    {
                        ObjectElementInfo item = items[i];
                        if (i >= maxRows) break;

                        // One StringBuilder is reused for every line, so it is emptied before each
                        // row.
                        csvLine.Length = 0;
                        // Cells come from each item's Properties in their own order and are not
                        // looked up by the header's column names.
                        foreach (DataElementInfo column in item.Properties)
                            csvLine.Append(column.Value).Append(",");

                        lines.Add(csvLine.ToString().TrimEnd(','));
                    }
                }
            }
            return lines;
        }

        public static String SimplifyQueryListName(String name)
        {
            // Worked case: in 'Orders(7)?a=1;b=2;' the '?' comes before the last ';', so
            // '?a=1;b=2;' becomes '#P'. Then the span from the first '(' to the last ')' is
            // removed, giving 'Orders#P'.
            if (name.IsNotNullOrEmpty())
            {
                Int32 indexOfParameter = name.IndexOf('?');
                if (indexOfParameter > -1)
                {
                    Int32 indexOfParameterEnd = name.LastIndexOf(';');
                    if (indexOfParameterEnd > -1 && indexOfParameter < indexOfParameterEnd)
                    {
                        name = name.Replace(name.Substring(indexOfParameter, 1 + indexOfParameterEnd - indexOfParameter), "#P");
                        Int32 indexOfInvokerIdStart = name.IndexOf('(');
                        if (indexOfInvokerIdStart > -1)
                        {
                            Int32 indexOfInvokerIdEnd = name.LastIndexOf(')');
                            if (indexOfInvokerIdEnd > -1 && indexOfInvokerIdStart < indexOfInvokerIdEnd)
                                name = name.Replace(name.Substring(indexOfInvokerIdStart, 1 + indexOfInvokerIdEnd - indexOfInvokerIdStart), String.Empty);
                        }
                        return name;
                    }
                    else
                    {
                        // With no ';' after the '?', everything from the '?' to the end is
                        // replaced, so 'Orders?a=1' becomes 'Orders#P'; the parenthesis step is
                        // not applied here.
                        return name.Replace(name.Substring(indexOfParameter, name.Length - indexOfParameter), "#P");
                    }
                }
            }
            return name;
        }
        public static String SimplifyQueryListName(DesignerBinding binding, String defaultName = "?")
        {
            if (binding != null)
            {
                if (DesignerBindingExtensions.AreParametersDefined(binding))
                    return binding.ElementNameWithParameters.Replace(binding.ParametersString, "#P");
                else
                    return binding.ElementName;
            }
            // A null binding gives defaultName, or '?' when defaultName is itself null.
            return defaultName ?? "?";
        }
    }
}
