/*
 * Reads the designer's current project package and turns its data elements, function scripts,
 * extension custom lists, resources and connections into name arrays, lookup results and folder
 * maps for the designer. Each call reads the package again through GetPackage or GetPackageData,
 * so results follow whatever package is current and no state is kept between calls. Folder maps
 * from GetFolderElementMap and GetFolderResourceMap are passed, one key-value pair per call, to
 * the CreateFolderSnippetNodeItems methods, which grow a nested snippet node tree under a
 * caller-supplied parent. The SplitData overloads parse '~'-separated strings into typed tuples
 * through ConvertTo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.ExtensionKit;
using DataElementInfoExtensions = Obdenix.Designer.DataElementInfoExtensions;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Stateless static helper: it has only constants and static methods, and is internal to its
/// assembly. Extension methods such as SplitData and ConvertTypeToCheckType become available on
/// string and Type wherever this namespace is imported.
/// </summary>
internal static class DataHelper
{
    /// <summary>
    /// Value inputs of the list element blocks are named with this prefix and a column name or
    /// position, e.g. "_p0".
    /// </summary>
    public const string LIST_ELEMENT_INPUT_PREFIX = "_p";
    /// <summary>
    /// Re-exposes DataType.Number and DataType.Boolean under this class. Because they are const,
    /// their values are copied into each call site when that code is compiled.
    /// </summary>
    public const string DataTypeNumber = DataType.Number;
    public const string DataTypeBoolean = DataType.Boolean;

    /// <summary>
    /// Returns the live package with no caching, so each helper sees the package as it is at the
    /// moment of the call. Callers here test the result for null before using it.
    /// </summary>
    public static PackageInfo GetPackage()
    {
        return ObdenixProject.Package;
    }

    /// <summary>
    /// Shortcut to the package's Data; helpers that work on data elements test this result for null
    /// and fall back to an empty array or null.
    /// </summary>
    public static DataInfo GetPackageData()
    {
        return ObdenixProject.Package.Data;
    }

    /// <summary>
    /// Looks the name up through the element collection's indexer. The type pattern also yields
    /// null when the indexer returns null or returns an element of another kind, so null means
    /// either no data or no connection list with that name.
    /// </summary>
    public static ConnectionListElementInfo GetConnectionList(string name)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            if (data.Elements[name] is ConnectionListElementInfo connectionList)
            {
                return connectionList;
            }
        }
        return null;
    }

    /// <summary>
    /// Flow names come back in the package's collection order, without sorting, and an empty array
    /// replaces null when there is no package.
    /// </summary>
    public static string[] GetFlows()
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            return package.Flows.Select(f => f.Name).ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Keeps only elements that are TimeElementInfo, subclasses included, in collection order,
    /// without sorting.
    /// </summary>
    public static string[] GetTimeElements()
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            return package.Data.Elements.Where(e => e is TimeElementInfo).Select(e => e.Name).ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Timer script names in collection order; an empty array when no package is loaded.
    /// </summary>
    public static string[] GetGlobalTimerScripts()
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            return package.Timers.Select(e => e.Name).ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Filters function scripts on two Presence flags. Optional accepts both cases, None rejects
    /// scripts that have the feature, and Mandatory rejects scripts that lack it. Example: a script
    /// with two parameters and ReturnType Number passes the defaults, but fails with
    /// parameterPresence None because hasParameters is true.
    /// </summary>
    public static string[] GetFunctionScriptNames(bool onlyUserVisible = true, Presence parameterPresence = Presence.Optional, Presence returnValuePresence = Presence.Optional)
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            Func<FunctionScriptInfo, bool> filter = fs =>
            {
                if (onlyUserVisible && !fs.IsUserVisible)
                {
                    return false;
                }
                // A null Parameters collection counts as zero parameters, so such a script passes
                // None and fails Mandatory.
                bool hasParameters = (fs.Parameters?.Count ?? 0) > 0;
                // A return value counts only for Number, String or Boolean. Any other ReturnType,
                // Undefined for example, is treated as no return value.
                bool hasReturnValue = fs.ReturnType == FunctionScriptParameterType.Number
                    || fs.ReturnType == FunctionScriptParameterType.String
                    || fs.ReturnType == FunctionScriptParameterType.Boolean;
                if (parameterPresence == Presence.None && hasParameters)
                {
                    return false;
                }
                if (parameterPresence == Presence.Mandatory && !hasParameters)
                {
                    return false;
                }
                if (returnValuePresence == Presence.None && hasReturnValue)
                {
                    return false;
                }
                if (returnValuePresence == Presence.Mandatory && !hasReturnValue)
                {
                    return false;
                }
                return true;
            };
            // Distinct removes repeated names, such as two scripts sharing a name. OrderBy then
            // sorts with the default string comparer, so the order follows the current culture.
            return package.FunctionScripts.Where(filter).Select(f => f.Name).Distinct().OrderBy(f => f).ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Matches with string ==, which is ordinal and case-sensitive, and returns the first script
    /// found. The result is null when there is no package or no script by that name.
    /// </summary>
    public static FunctionScriptInfo GetFunctionScript(string name)
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            return package.FunctionScripts.Where(fs => fs.Name == name).FirstOrDefault();
        }
        return null;
    }

    /// <summary>
    /// Narrows the return type to Number, String or Boolean. An unknown script name, or any other
    /// return type, falls back to String instead of Undefined.
    /// </summary>
    public static FunctionScriptParameterType GetFunctionScriptReturnType(string name)
    {
        FunctionScriptInfo function = GetFunctionScript(name);
        if (function != null)
        {
            if (function.ReturnType == FunctionScriptParameterType.Number
                || function.ReturnType == FunctionScriptParameterType.String
                || function.ReturnType == FunctionScriptParameterType.Boolean)
            {
                return function.ReturnType;
            }
        }
        return FunctionScriptParameterType.String;
    }

    public static FunctionScriptParameterInfo[] GetFunctionScriptParameters(string name)
    {
        return GetFunctionScriptParameters(name, out _);
    }

    /// <summary>
    /// returnType stays Undefined only when there is no package or no script by that name. A script
    /// without parameters still reports its ReturnType but yields an empty array. When parameters
    /// exist, they are copied into a new array with ToArray.
    /// </summary>
    public static FunctionScriptParameterInfo[] GetFunctionScriptParameters(string name, out FunctionScriptParameterType returnType)
    {
        returnType = FunctionScriptParameterType.Undefined;
        if (GetPackage() != null)
        {
            FunctionScriptInfo function = GetFunctionScript(name);
            if (function != null)
            {
                if (function.Parameters != null && function.Parameters.Count > 0)
                {
                    returnType = function.ReturnType;
                    return function.Parameters.ToArray();
                }
                returnType = function.ReturnType;
            }
        }
        return Array.Empty<FunctionScriptParameterInfo>();
    }

    /// <summary>
    /// Collects ExtensionIDs of custom list elements whose extension definition has at least one
    /// matching function. A function with exactly one return parameter matches when withReturnValue
    /// is true, and one with none matches when it is false, so functions with two or more return
    /// parameters never match. The list has no repeats and is sorted with Array.Sort.
    /// </summary>
    public static string[] GetExtensionNamesWithFunctions(bool withReturnValue)
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            var names = new List<string>();
            foreach (CustomListElementInfo element in package.Data.Elements.OfType<CustomListElementInfo>())
            {
                // When the extension manager or its definition is null, the null-conditional chain
                // gives null and the element is skipped. MainWindow.Current itself is dereferenced
                // with no check.
                CustomListFunctionDefinitionCollection functions = MainWindow.Current.ExtensionManager?.GetCustomListDefinition(element.CustomListID, true, element)?.Functions;
                if (functions != null && functions.Count > 0)
                {
                    bool matches = withReturnValue
                        ? functions.Any(f => f.ReturnParameters.Count == 1)
                        : functions.Any(f => f.ReturnParameters.Count == 0);
                    // The Contains check keeps one entry per ExtensionID, because several custom
                    // lists can come from the same extension.
                    if (matches && !names.Contains(element.ExtensionID))
                    {
                        names.Add(element.ExtensionID);
                    }
                }
            }
            // When no name is collected, control falls through to the same empty-array return used
            // when there is no package.
            if (names.Count > 0)
            {
                string[] result = names.ToArray();
                Array.Sort(result);
                return result;
            }
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Works like GetExtensionNamesWithFunctions but collects the list element names. An
    /// extensionID of null takes lists from every extension; otherwise it keeps only lists whose
    /// ExtensionID is equal to it, compared ordinally.
    /// </summary>
    public static string[] GetExtensionListNamesWithFunctions(bool withReturnValue, string extensionID = null)
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            var names = new List<string>();
            foreach (CustomListElementInfo element in package.Data.Elements.OfType<CustomListElementInfo>())
            {
                if (extensionID != null && element.ExtensionID != extensionID)
                {
                    continue;
                }
                CustomListFunctionDefinitionCollection functions = MainWindow.Current.ExtensionManager?.GetCustomListDefinition(element.CustomListID, true, element)?.Functions;
                if (functions != null && functions.Count > 0)
                {
                    bool matches = withReturnValue
                        ? functions.Any(f => f.ReturnParameters.Count == 1)
                        : functions.Any(f => f.ReturnParameters.Count == 0);
                    if (matches && !names.Contains(element.Name))
                    {
                        names.Add(element.Name);
                    }
                }
            }
            if (names.Count > 0)
            {
                string[] result = names.ToArray();
                Array.Sort(result);
                return result;
            }
        }
        return Array.Empty<string>();
    }

    private static string GetExtensionListID(string listName)
    {
        return GetExtensionListID(listName, out _);
    }

    /// <summary>
    /// Takes the first element, of any kind, whose name equals listName, using ordinal Equals. Only
    /// when that element is a CustomListElementInfo are its CustomListID and the element returned;
    /// otherwise both results are null.
    /// </summary>
    private static string GetExtensionListID(string listName, out CustomListElementInfo listElement)
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            if (package.Data.Elements.FirstOrDefault(d => d.Name.Equals(listName)) is CustomListElementInfo element)
            {
                listElement = element;
                return element.CustomListID;
            }
        }
        listElement = null;
        return null;
    }

    /// <summary>
    /// Returns function names of one extension list in the definition's order, without sorting. The
    /// same one-or-zero return parameter rule as above applies. Unlike the name helpers, it returns
    /// null rather than an empty array when there is no extension manager or no definition. A list
    /// name that is not found still reaches the manager, with a null ID and a null element.
    /// </summary>
    public static string[] GetFunctionsOfExtensionListName(string listName, bool withReturnValue)
    {
        string listId = GetExtensionListID(listName, out CustomListElementInfo listElement);
        DesignerExtensionManager manager = MainWindow.Current.ExtensionManager;
        if (manager == null)
        {
            return null;
        }
        CustomListDefinition definition = manager.GetCustomListDefinition(listId, true, listElement);
        if (definition == null)
        {
            return null;
        }
        return definition.Functions
            .Where(e => (e.ReturnParameters.Count == 1 && withReturnValue) || (e.ReturnParameters.Count == 0 && !withReturnValue))
            .Select(e => e.Name)
            .ToArray();
    }

    /// <summary>
    /// Gives the Type string of the function's first return parameter. Null comes back when the
    /// package, manager, definition or function is missing, or when the function has no return
    /// parameters. The function name must match exactly, using ordinal Equals.
    /// </summary>
    public static string GetExtensionFunctionReturnParameter(string listName, string functionName)
    {
        string listId = GetExtensionListID(listName, out CustomListElementInfo listElement);
        if (GetPackage() != null)
        {
            DesignerExtensionManager manager = MainWindow.Current.ExtensionManager;
            if (manager == null)
            {
                return null;
            }
            CustomListDefinition definition = manager.GetCustomListDefinition(listId, true, listElement);
            if (definition == null)
            {
                return null;
            }
            CustomListFunctionDefinition function = definition.Functions.FirstOrDefault(f => f.Name.Equals(functionName));
            if (function == null)
            {
                return null;
            }
            return function.ReturnParameters.FirstOrDefault()?.Type;
        }
        return null;
    }

    /// <summary>
    /// Every missing step, whether package, manager, definition or function, ends in a new empty
    /// collection rather than null. Callers can therefore iterate the result without a null check.
    /// </summary>
    public static CustomListFunctionInputParameterDefinitionCollection GetExtensionFunctionInputParameters(string listName, string functionName)
    {
        string listId = GetExtensionListID(listName, out CustomListElementInfo listElement);
        if (GetPackage() != null)
        {
            DesignerExtensionManager manager = MainWindow.Current.ExtensionManager;
            CustomListFunctionInputParameterDefinitionCollection parameters = manager?.GetCustomListDefinition(listId, true, listElement)?.Functions
                .FirstOrDefault(f => f.Name.Equals(functionName))?.InputParameters;
            return parameters ?? new CustomListFunctionInputParameterDefinitionCollection();
        }
        return new CustomListFunctionInputParameterDefinitionCollection();
    }

    /// <summary>
    /// Maps .NET type names to the designer's type names, with a case-sensitive switch. "Double"
    /// becomes "Number", while "String" and "Boolean" stay as they are. Any other input, "Int32" or
    /// "double" for example, sets param to "Undefined" and returns false.
    /// </summary>
    public static bool TryParseExtensionParameter(string input, out string param)
    {
        switch (input)
        {
            case "String":
                param = "String";
                break;
            case "Double":
                param = "Number";
                break;
            case "Boolean":
                param = "Boolean";
                break;
            default:
                param = "Undefined";
                return false;
        }
        return true;
    }

    /// <summary>
    /// The null guard runs on the first comparison, before any mapping. Only double maps to
    /// "Number" and only bool maps to "Boolean"; every other type, int and decimal included,
    /// becomes "String".
    /// </summary>
    public static string ConvertTypeToCheckType(this Type type)
    {
        if (ObjectExtensions.GetOrThrowIfNull(type, nameof(type)) == typeof(double))
        {
            return "Number";
        }
        if (type == typeof(bool))
        {
            return "Boolean";
        }
        return "String";
    }

    /// <summary>
    /// Builds a name-to-CLR-type map, sorted by key with the default string comparer. Dictionary
    /// Add throws ArgumentException when the same name appears in two of the three variable kinds,
    /// because a key may be added only once.
    /// </summary>
    public static IReadOnlyDictionary<string, Type> GetPrimitiveVariableNameTypeMap()
    {
        var map = new SortedDictionary<string, Type>();
        foreach (string name in GetStringVariableNames())
        {
            map.Add(name, typeof(string));
        }
        foreach (string name in GetNumberVariableNames())
        {
            map.Add(name, typeof(double));
        }
        foreach (string name in GetBooleanVariableNames())
        {
            map.Add(name, typeof(bool));
        }
        return map;
    }

    /// <summary>
    /// Concatenates three groups, strings first, then numbers, then booleans. Each group is sorted
    /// on its own by GetDataElementNamesOfType, but the whole array is not, and repeated names are
    /// kept.
    /// </summary>
    public static string[] GetPrimitiveVariableNames()
    {
        var names = new List<string>();
        names.AddRange(GetStringVariableNames());
        names.AddRange(GetNumberVariableNames());
        names.AddRange(GetBooleanVariableNames());
        return names.ToArray();
    }

    /// <summary>
    /// Each of these typed wrappers returns the sorted names of elements of one element type,
    /// subclasses included, and an empty array when there is no package data.
    /// </summary>
    public static string[] GetStringVariableNames()
    {
        return GetDataElementNamesOfType<ObdenixStringElementInfo>();
    }

    public static string[] GetNumberVariableNames()
    {
        return GetDataElementNamesOfType<ObdenixNumberElementInfo>();
    }

    public static string[] GetBooleanVariableNames()
    {
        return GetDataElementNamesOfType<ObdenixBooleanElementInfo>();
    }

    public static string[] GetS7ListNames()
    {
        return GetDataElementNamesOfType<S7ListElementInfo>();
    }

    public static string[] GetSqlServerListNames()
    {
        return GetDataElementNamesOfType<SqlServerNativeListElementInfo>();
    }

    /// <summary>
    /// With no filterType, every edge list is returned. With a filterType, only lists with exactly
    /// that EdgeType are kept. Names stay in collection order.
    /// </summary>
    public static string[] GetEdgeListNames(ObdenixEdgeType? filterType = null)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            IEnumerable<EdgeListElementInfo> lists = data.Elements.Where(e => e is EdgeListElementInfo).Cast<EdgeListElementInfo>();
            if (filterType.HasValue)
            {
                lists = lists.Where(e => e.EdgeType == filterType.Value);
            }
            return lists.Select(e => e.Name).ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Finds the first edge list with exactly this name and returns its EdgeType. Unknown comes
    /// back when there is no data or no such edge list.
    /// </summary>
    public static ObdenixEdgeType GetEdgeListType(string listName)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            return (data.Elements.Where(e => e is EdgeListElementInfo && e.Name.Equals(listName)).FirstOrDefault() as EdgeListElementInfo)?.EdgeType
                ?? ObdenixEdgeType.Unknown;
        }
        return ObdenixEdgeType.Unknown;
    }

    /// <summary>
    /// Keeps hub lists only when SelectWithSql is false, then sorts their names.
    /// </summary>
    public static string[] GetHubListNames()
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            var names = new List<string>();
            foreach (ObdenixHUBDsListElementInfo list in data.Elements
                .Where(e => e is ObdenixHUBDsListElementInfo hubList && !hubList.SelectWithSql)
                .Cast<ObdenixHUBDsListElementInfo>())
            {
                names.Add(list.Name);
            }
            names.Sort();
            return names.ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Reads the "Name" property of each item in the named edge list. Items whose property lookup
    /// gives null, or a value that is not a string, are skipped. The result is sorted, and it is
    /// empty when the list does not exist.
    /// </summary>
    public static string[] GetEdgeBoxNames(string list)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            EdgeListElementInfo edgeList = data.Elements
                .Where(e => e is EdgeListElementInfo && e.Name.Equals(list))
                .Cast<EdgeListElementInfo>()
                .FirstOrDefault();
            if (edgeList != null)
            {
                var names = new List<string>();
                foreach (ObjectElementInfo item in edgeList.Items)
                {
                    if (item.Properties["Name"]?.Value is string name)
                    {
                        names.Add(name);
                    }
                }
                names.Sort();
                return names.ToArray();
            }
        }
        return Array.Empty<string>();
    }

    public static string[] GetPBBoxNamesForList()
    {
        return GetPBBoxNames(ObdenixDataSourceType.List);
    }

    public static string[] GetPBBoxNamesForVariable()
    {
        return GetPBBoxNames(ObdenixDataSourceType.Variable);
    }

    /// <summary>
    /// Keeps the data source lists whose DataSourceType equals the requested one, and returns their
    /// names sorted.
    /// </summary>
    public static string[] GetPBBoxNames(ObdenixDataSourceType dataSourceType)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            var names = new List<string>();
            foreach (ObdenixDsListElementInfo list in data.Elements
                .Where(e => e is ObdenixDsListElementInfo dsList && dsList.DataSourceType == dataSourceType)
                .Cast<ObdenixDsListElementInfo>())
            {
                names.Add(list.Name);
            }
            names.Sort();
            return names.ToArray();
        }
        return Array.Empty<string>();
    }

    public static string[] GetPBBoxNamesForVariableContainingStringColumns()
    {
        return GetPBBoxNamesForVariableContainingColumnType(DataElementInfoTypes.String);
    }

    public static string[] GetPBBoxNamesForVariableContainingNumberColumns()
    {
        return GetPBBoxNamesForVariableContainingColumnType(DataElementInfoTypes.Number);
    }

    public static string[] GetPBBoxNamesForVariableContainingBooleanColumns()
    {
        return GetPBBoxNamesForVariableContainingColumnType(DataElementInfoTypes.Boolean);
    }

    /// <summary>
    /// Keeps variable-sourced data source lists that have at least one column of the requested
    /// type. Example: a list with only Number columns appears for DataElementInfoTypes.Number, but
    /// not for String or Boolean.
    /// </summary>
    public static string[] GetPBBoxNamesForVariableContainingColumnType(DataElementInfoTypes type)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            IEnumerable<ObdenixDsListElementInfo> lists = data.Elements
                .Where(e => e is ObdenixDsListElementInfo dsList && dsList.DataSourceType == ObdenixDataSourceType.Variable)
                .Cast<ObdenixDsListElementInfo>();
            var names = new List<string>();
            foreach (ObdenixDsListElementInfo list in lists)
            {
                if (list.Columns.Any(c => c.DataType == type))
                {
                    names.Add(list.Name);
                }
            }
            names.Sort();
            return names.ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Variable lists (ObdenixListElementInfo) are controlled only by variableLists. Every other
    /// list needs dataLists, and dataflows additionally need the dataflows flag. When both list
    /// flags are false, the result is empty before the package is read. additionalSelector runs
    /// before the type filters.
    /// </summary>
    public static string[] GetListNames(bool dataLists = true, bool variableLists = true, bool dataflows = true, Func<ListElementInfo, bool> additionalSelector = null)
    {
        // Example: dataLists true, variableLists false and dataflows false leaves only lists that
        // are neither ObdenixListElementInfo nor QueryListElementInfo. Names are sorted at the
        // end.
        if (dataLists || variableLists)
        {
            DataInfo data = GetPackageData();
            if (data != null)
            {
                IEnumerable<ListElementInfo> lists = data.Elements.Where(e => e is ListElementInfo).Cast<ListElementInfo>();
                if (additionalSelector != null)
                {
                    lists = lists.Where(additionalSelector);
                }
                var names = new List<string>();
                foreach (ListElementInfo list in lists)
                {
                    // A variable list is decided by variableLists alone and never reaches the
                    // dataLists or dataflows tests below.
                    if (list is ObdenixListElementInfo)
                    {
                        if (!variableLists)
                        {
                            continue;
                        }
                    }
                    else if (!dataLists || (list is QueryListElementInfo && !dataflows))
                    {
                        continue;
                    }
                    names.Add(list.Name);
                }
                names.Sort();
                return names.ToArray();
            }
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Groups elements by folder key, built as "/" plus the normalized element path. The "/" root
    /// entry is always present when data exists, even if it stays empty, while a null data gives an
    /// empty map. Keys are compared case-sensitively, so paths that differ only in case make
    /// separate keys. The tree builders merge such folders later, because they match names
    /// case-insensitively.
    /// </summary>
    public static IDictionary<string, IList<DataElementInfo>> GetFolderElementMap(Func<DataElementInfo, bool> predicate = null)
    {
        var map = new Dictionary<string, IList<DataElementInfo>>();
        DataInfo data = GetPackageData();
        if (data != null)
        {
            map.Add("/", new List<DataElementInfo>());
            foreach (DataElementInfo element in data.Elements)
            {
                if (predicate == null || predicate(element))
                {
                    string path = "/" + TreePathHelper.Normalize(element.Path);
                    if (map.ContainsKey(path))
                    {
                        map[path].Add(element);
                    }
                    else
                    {
                        map.Add(path, new List<DataElementInfo> { element });
                    }
                }
            }
        }
        return map;
    }

    /// <summary>
    /// Keeps data lists, excluding variable lists and dataflows, together with time elements. Every
    /// other element kind is left out of the data node's map.
    /// </summary>
    public static IDictionary<string, IList<DataElementInfo>> GetFolderElementMapForDataNode()
    {
        return GetFolderElementMap(element =>
        {
            if (element is ListElementInfo)
            {
                if (element is ObdenixListElementInfo)
                {
                    return false;
                }
                if (element is QueryListElementInfo)
                {
                    return false;
                }
                return true;
            }
            if (element is TimeElementInfo)
            {
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Builds keys for dataflows only. A QueryListElementInfo's Path is looked up as an element
    /// name, so a dataflow can sit under another dataflow. Example: B has Path "A", and A is a
    /// dataflow with Path "X". The walk inserts the normalized "A", then the normalized "X", giving
    /// the key "/X/A" when normalizing leaves both unchanged.
    /// </summary>
    public static IDictionary<string, IList<DataElementInfo>> GetFolderElementMapForDataflowsNode()
    {
        var map = new Dictionary<string, IList<DataElementInfo>>();
        DataInfo data = GetPackageData();
        if (data != null)
        {
            DataElementInfoCollection elements = data.Elements;
            foreach (DataElementInfo element in elements.Where(e => e is QueryListElementInfo))
            {
                DataElementInfo current = element;
                var segments = new List<string>();
                while (current != null && StringExtensions.IsNotNullOrEmpty(current.Path))
                {
                    segments.Insert(0, TreePathHelper.Normalize(current.Path));
                    // The walk follows the chain further only while the current element is a
                    // dataflow. A parent of another kind adds its own path once, and the next step
                    // sets current to null, which ends the loop.
                    current = current is QueryListElementInfo ? elements[current.Path] : null;
                }
                // A dataflow with an empty path collects no segments and lands under the "/" key.
                string path = "/" + string.Join("/", segments.ToArray());
                if (map.TryGetValue(path, out IList<DataElementInfo> existing))
                {
                    existing.Add(element);
                }
                else
                {
                    map.Add(path, new List<DataElementInfo> { element });
                }
            }
        }
        return map;
    }

    /// <summary>
    /// Compares exact runtime types with Contains on GetType, so subclasses of these four types are
    /// excluded, unlike the `is` checks used elsewhere.
    /// </summary>
    public static IDictionary<string, IList<DataElementInfo>> GetFolderElementMapForVariablesNode()
    {
        Type[] validTypes = new Type[]
        {
            typeof(ObdenixListElementInfo),
            typeof(ObdenixNumberElementInfo),
            typeof(ObdenixStringElementInfo),
            typeof(ObdenixBooleanElementInfo)
        };
        return GetFolderElementMap(element => validTypes.Contains(element.GetType()));
    }

    /// <summary>
    /// Accepts only list elements. Variable lists depend on variableLists and other lists on
    /// dataLists, and queryLists is then checked on its own for dataflows that passed that first
    /// test.
    /// </summary>
    public static IDictionary<string, IList<DataElementInfo>> GetFolderListMap(bool dataLists = true, bool variableLists = true, bool queryLists = true)
    {
        return GetFolderElementMap(element =>
        {
            if (element is ListElementInfo)
            {
                if (element is ObdenixListElementInfo)
                {
                    if (!variableLists)
                    {
                        return false;
                    }
                }
                else if (!dataLists)
                {
                    return false;
                }
                if (element is QueryListElementInfo && !queryLists)
                {
                    return false;
                }
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Walks the key's segments down from parentNode. When the current node's name differs from the
    /// segment, ignoring case, an existing child folder of that name is reused. Otherwise a new
    /// folder is created and inserted in sorted order. When the current node already bears the
    /// segment's name, the lookup is skipped and a new child folder is still created under it.
    /// Leaves then go into the deepest folder reached.
    /// </summary>
    public static void CreateFolderSnippetNodeItemsForFolderElementMap(KeyValuePair<string, IList<DataElementInfo>> kvp, LuaGroupSnippetNodeItem parentNode, bool addTypeName, Action<LuaGroupSnippetNodeItem, LuaGroupSnippetNodeItem, DataElementInfo> operation)
    {
        if (kvp.Key != "/")
        {
            string[] segments = kvp.Key.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pathSegment in segments)
            {
                if (!parentNode.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase))
                {
                    LuaFolderGroupSnippetNodeItem existingFolder = parentNode.Children
                        .OfType<LuaFolderGroupSnippetNodeItem>()
                        .FirstOrDefault(n => n.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase));
                    if (existingFolder != null)
                    {
                        parentNode = existingFolder;
                        continue;
                    }
                }
                var folder = new LuaFolderGroupSnippetNodeItem(pathSegment, "Data folder of the Package Explorer")
                {
                    ParentNode = parentNode,
                    IconName = "pb_icon_folder"
                };
                SnippetNodeItemExtensions.AddNodeSorted(parentNode, folder);
                parentNode = folder;
            }
        }
        foreach (DataElementInfo element in kvp.Value)
        {
            string displayName = element.Name;
            if (addTypeName)
            {
                // Example: a number element "Count" with addTypeName gives "Count (<type name>)".
                // The snippet text is always "data." plus the bare name, so the type suffix
                // affects the label only.
                displayName = displayName + " (" + DataElementInfoExtensions.ToTypeName(element) + ")";
            }
            var item = new LuaGroupSnippetNodeItem(displayName, element.ElementTypeName, "data." + element.Name)
            {
                ParentNode = parentNode
            };
            // Dataflows always get the dataflow icon. Other elements take the path of their
            // class's DisplayIconAttribute, and keep the item's default icon when the attribute is
            // absent or its path is empty.
            if (element is QueryListElementInfo)
            {
                item.IconName = "pb_icon_dataflow";
            }
            else
            {
                DisplayIconAttribute icon = element.GetType().GetCustomAttribute<DisplayIconAttribute>();
                if (icon != null && StringExtensions.IsNotNullOrEmpty(icon.Path))
                {
                    item.IconName = icon.Path;
                }
            }
            SnippetNodeItemExtensions.AddLeafSorted(parentNode, item);
            // The callback runs after the leaf is inserted and receives the folder it went into,
            // the new item and the source element.
            operation?.Invoke(parentNode, item, element);
        }
    }

    /// <summary>
    /// Variant for keys from GetFolderElementMapForDataflowsNode. A segment that names a dataflow
    /// becomes a dataflow node that later segments nest under, while any other segment becomes a
    /// folder. elementsCreated records dataflow names already emitted. The caller must pass the
    /// same list to every call for one tree, so that a dataflow appearing both as a parent segment
    /// and as a leaf is added only once.
    /// </summary>
    public static void CreateFolderSnippetNodeItemsForFolderElementMapQueries(KeyValuePair<string, IList<DataElementInfo>> kvp, LuaGroupSnippetNodeItem parentNode, bool addTypeName, List<string> elementsCreated, Action<LuaGroupSnippetNodeItem, LuaGroupSnippetNodeItem, DataElementInfo> operation)
    {
        PackageInfo package = GetPackage();
        if (package == null)
        {
            return;
        }
        DataElementInfoCollection elements = package.Data.Elements;
        if (elements == null)
        {
            return;
        }
        // Resolves each segment through the element indexer, because the dataflow map writes names
        // of parent dataflows into the key.
        if (kvp.Key != "/")
        {
            string[] segments = kvp.Key.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pathSegment in segments)
            {
                if (!parentNode.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase))
                {
                    var existingNode = (LuaGroupSnippetNodeItem)parentNode.Children
                        .Where(e => e is LuaGroupSnippetNodeItem)
                        .FirstOrDefault(n => n.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase));
                    if (existingNode != null)
                    {
                        parentNode = existingNode;
                        continue;
                    }
                }
                DataElementInfo segmentElement = elements[pathSegment];
                if (segmentElement is QueryListElementInfo)
                {
                    // A dataflow already recorded in elementsCreated and not found as a child here
                    // creates nothing, and parentNode stays where it is for the next segment.
                    if (!elementsCreated.Contains(segmentElement.Name))
                    {
                        string displayName = segmentElement.Name;
                        if (addTypeName)
                        {
                            displayName = displayName + " (" + DataElementInfoExtensions.ToTypeName(segmentElement) + ")";
                        }
                        var dataflowNode = new LuaGroupSnippetNodeItem(displayName, segmentElement.ElementTypeName, "data." + segmentElement.Name)
                        {
                            ParentNode = parentNode,
                            IconName = "pb_icon_dataflow"
                        };
                        SnippetNodeItemExtensions.AddLeafSorted(parentNode, dataflowNode);
                        // The new dataflow node becomes the parent before the callback runs, so
                        // the callback receives the dataflow node as both parent and item.
                        parentNode = dataflowNode;
                        operation?.Invoke(parentNode, dataflowNode, segmentElement);
                        elementsCreated.Add(segmentElement.Name);
                    }
                }
                else
                {
                    var folder = new LuaFolderGroupSnippetNodeItem(pathSegment, "Data folder of the Package Explorer")
                    {
                        ParentNode = parentNode,
                        IconName = "pb_icon_folder"
                    };
                    SnippetNodeItemExtensions.AddNodeSorted(parentNode, folder);
                    parentNode = folder;
                }
            }
        }
        foreach (DataElementInfo element in kvp.Value)
        {
            string displayName = element.Name;
            // Leaves are skipped by bare element name, which matches what the segment branch
            // records in elementsCreated. This loop adds nothing to that list itself.
            if (elementsCreated.Contains(displayName))
            {
                continue;
            }
            if (addTypeName)
            {
                displayName = displayName + " (" + DataElementInfoExtensions.ToTypeName(element) + ")";
            }
            var item = new LuaGroupSnippetNodeItem(displayName, element.ElementTypeName, "data." + element.Name)
            {
                ParentNode = parentNode
            };
            if (element is QueryListElementInfo)
            {
                item.IconName = "pb_icon_dataflow";
            }
            else
            {
                DisplayIconAttribute icon = element.GetType().GetCustomAttribute<DisplayIconAttribute>();
                if (icon != null && StringExtensions.IsNotNullOrEmpty(icon.Path))
                {
                    item.IconName = icon.Path;
                }
            }
            SnippetNodeItemExtensions.AddLeafSorted(parentNode, item);
            operation?.Invoke(parentNode, item, element);
        }
    }

    /// <summary>
    /// Maps folders to resources, leaving out any path ending in ".lua" in any case and taking
    /// resources in FileName order. The folder is the path up to its last '/', with a leading '/'
    /// added when missing. Example: "Img/Logo.png" gives the folder "/Img" and the key "/img",
    /// while "a.png" and "/x.png" both give "/".
    /// </summary>
    public static IDictionary<string, Tuple<string, IList<ResourceInfo>>> GetFolderResourceMap(Func<ResourceInfo, bool> predicate = null)
    {
        var map = new Dictionary<string, Tuple<string, IList<ResourceInfo>>>();
        PackageInfo package = GetPackage();
        if (package != null)
        {
            ResourceInfoCollection resources = package.Resources;
            if (resources != null)
            {
                map.Add("/", new Tuple<string, IList<ResourceInfo>>("/", new List<ResourceInfo>()));
                foreach (ResourceInfo resource in resources
                    .Where(r => !r.Path.EndsWith(".lua", StringComparison.InvariantCultureIgnoreCase))
                    .OrderBy(r => r.FileName))
                {
                    if (predicate == null || predicate(resource))
                    {
                        string path = resource.Path;
                        string folder = path.LastIndexOf('/') == -1 ? "/" : path.Substring(0, path.LastIndexOf('/'));
                        if (!folder.StartsWith("/"))
                        {
                            folder = "/" + folder;
                        }
                        // The lowercased key merges folders that differ only in case. Item1 keeps
                        // the original-case folder of the first resource seen for that key, which
                        // is used later for display names.
                        string key = folder.ToLowerInvariant();
                        if (map.ContainsKey(key))
                        {
                            map[key].Item2.Add(resource);
                        }
                        else
                        {
                            map.Add(key, new Tuple<string, IList<ResourceInfo>>(folder, new List<ResourceInfo> { resource }));
                        }
                    }
                }
            }
        }
        return map;
    }

    /// <summary>
    /// Splits the lowercase key for matching and the original-case folder for display. Both splits
    /// have the same number of segments, since ToLowerInvariant never adds or removes '/'. Existing
    /// child folders are matched by ExtraName, which holds the lowercase segment, while new folders
    /// show the original-case segment as their name.
    /// </summary>
    public static void CreateFolderSnippetNodeItemsForFolderResourceMap(KeyValuePair<string, Tuple<string, IList<ResourceInfo>>> kvp, GroupSnippetNodeItem parentNode, Func<GroupSnippetNodeItem, ResourceInfo, SnippetNodeItem> createElementItemFunc, Action<GroupSnippetNodeItem, SnippetNodeItem, ResourceInfo> operation)
    {
        string originalPath = kvp.Value.Item1;
        IList<ResourceInfo> resources = kvp.Value.Item2;
        if (kvp.Key != "/")
        {
            string[] segments = kvp.Key.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string[] originalSegments = originalPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < segments.Length; i++)
            {
                string pathSegment = segments[i];
                string originalSegment = originalSegments[i];
                if (!parentNode.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase))
                {
                    LuaFolderGroupSnippetNodeItem existingFolder = parentNode.Children
                        .OfType<LuaFolderGroupSnippetNodeItem>()
                        .FirstOrDefault(n => n.ExtraName.Equals(pathSegment, StringComparison.OrdinalIgnoreCase));
                    if (existingFolder != null)
                    {
                        parentNode = existingFolder;
                        continue;
                    }
                }
                var folder = new LuaFolderGroupSnippetNodeItem(originalSegment, pathSegment, "Resource folder of the Package Explorer")
                {
                    ParentNode = parentNode,
                    IconName = "pb_icon_folder"
                };
                SnippetNodeItemExtensions.AddNodeSorted(parentNode, folder);
                parentNode = folder;
            }
        }
        // The caller-supplied factory builds each leaf. A null factory or a null result skips that
        // resource, and the operation callback runs only for items that were added.
        foreach (ResourceInfo resource in resources)
        {
            SnippetNodeItem item = createElementItemFunc?.Invoke(parentNode, resource);
            if (item != null)
            {
                SnippetNodeItemExtensions.AddLeafSorted(parentNode, item);
                operation?.Invoke(parentNode, item, resource);
            }
        }
    }

    /// <summary>
    /// Maps resource ID to VisibleName for resources that can be exported, added in
    /// case-insensitive VisibleName order. Dictionary Add throws ArgumentException if two resources
    /// share an ID.
    /// </summary>
    public static Dictionary<string, string> GetExportableResources()
    {
        IOrderedEnumerable<ResourceInfo> resources = GetPackage().Resources
            .Where(s => ResourceInfoExtensions.CanExportTo(s))
            .OrderBy(s => s.VisibleName, StringComparer.InvariantCultureIgnoreCase);
        var result = new Dictionary<string, string>();
        foreach (ResourceInfo resource in resources)
        {
            result.Add(resource.ID, resource.VisibleName);
        }
        return result;
    }

    /// <summary>
    /// With selectTypes false, every FileName is returned and types is ignored. With selectTypes
    /// true, only the listed types pass, so calling it with no types returns an empty array. Names
    /// stay in collection order.
    /// </summary>
    public static string[] GetResourceNames(bool selectTypes = false, params ResourceInfoTypes[] types)
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            ResourceInfoCollection resources = package.Resources;
            if (resources != null)
            {
                var names = new List<string>();
                foreach (ResourceInfo resource in resources)
                {
                    if (!selectTypes || types.Contains(resource.Type))
                    {
                        names.Add(resource.FileName);
                    }
                }
                return names.ToArray();
            }
        }
        return Array.Empty<string>();
    }

    public static string[] GetNetworkShareResourceNames()
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            ResourceInfoCollection resources = package.Resources;
            if (resources != null)
            {
                // Names of network share resources, sorted case-insensitively with the invariant
                // culture.
                return resources.OfType<NetworkShareFileDirectResourceInfo>()
                    .Select(r => r.Name)
                    .OrderBy(n => n, StringComparer.InvariantCultureIgnoreCase)
                    .ToArray();
            }
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Matches the name case-insensitively with the invariant culture and returns the first match's
    /// ID, or null when there is no match.
    /// </summary>
    public static string GetNetworkShareResourceIdByName(string name)
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            ResourceInfoCollection resources = package.Resources;
            if (resources != null)
            {
                return resources.OfType<NetworkShareFileDirectResourceInfo>()
                    .FirstOrDefault(r => r.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))?.ID;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the resource by exact, case-sensitive FileName, reads the whole stream as UTF-8 text,
    /// and returns the #name# parameters found in it. ConfigureAwait(false) lets the code after the
    /// await resume off the caller's synchronization context, and the using blocks dispose the
    /// reader and the stream even if parsing throws.
    /// </summary>
    public static async Task<string[]> GetResourceDocumentXmlParametersAsync(string resourceName, CancellationToken cancellationToken = default)
    {
        PackageInfo package = GetPackage();
        if (package != null)
        {
            ResourceInfoCollection resources = package.Resources;
            if (resources != null)
            {
                ResourceInfo resource = resources.FirstOrDefault(r => r.FileName == resourceName);
                if (resource != null)
                {
                    using (Stream stream = await resource.GetStream(cancellationToken, null).ConfigureAwait(false))
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return GetTextParameters(reader.ReadToEnd(), true);
                    }
                }
            }
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// A parameter is a name between '#' signs that starts with a letter or underscore, followed by
    /// letters, digits or underscores. Example: "Hi #User_1#, #1x#" gives ["User_1"], because "1x"
    /// starts with a digit. Matches do not overlap, so "#a#b#" gives only "a", and repeated names
    /// are kept in text order. Null text gives an empty array.
    /// </summary>
    public static string[] GetTextParameters(string text, bool removeHashTag = true)
    {
        var regex = new Regex("(#[A-Za-z_]+[A-Za-z_0-9]*#)");
        MatchCollection matches = regex.Matches(text ?? string.Empty);
        string[] parameters = new string[matches.Count];
        for (int i = 0; i < matches.Count; i++)
        {
            string value = matches[i].Value;
            if (removeHashTag)
            {
                // Trim removes the enclosing '#' characters; the pattern allows no '#' inside the
                // name, so only the two delimiters are cut.
                value = value.Trim('#');
            }
            parameters[i] = value;
        }
        return parameters;
    }

    /// <summary>
    /// A null options argument is replaced by a new ListOptions with its own default flags. Each
    /// enabled flag can only exclude a list: dataflows by IgnoreDataflows, non-variable lists by
    /// VariableListsOnly, and lists not derived from ReloadableListElementInfo by
    /// ReloadableListsOnly, where subclasses count as reloadable. Names are sorted at the end.
    /// </summary>
    public static string[] GetListNamesWithOptions(ListOptions options = null)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            ListOptions listOptions = options ?? new ListOptions();
            var names = new List<string>();
            foreach (DataElementInfo element in data.Elements.Where(e => e is ListElementInfo))
            {
                bool include = true;
                if (listOptions.IgnoreDataflows && element is QueryListElementInfo)
                {
                    include = false;
                }
                if (include && listOptions.VariableListsOnly && !(element is ObdenixListElementInfo))
                {
                    include = false;
                }
                if (include && listOptions.ReloadableListsOnly && !typeof(ReloadableListElementInfo).IsAssignableFrom(element.GetType()))
                {
                    include = false;
                }
                if (include)
                {
                    names.Add(element.Name);
                }
            }
            names.Sort();
            return names.ToArray();
        }
        return Array.Empty<string>();
    }

    public static string[] GetListNamesContainingStringColumns(bool dataLists = true, bool variableLists = true)
    {
        return GetListNamesContainingColumnType(DataElementInfoTypes.String, dataLists, variableLists);
    }

    public static string[] GetListNamesContainingNumberColumns(bool dataLists = true, bool variableLists = true)
    {
        return GetListNamesContainingColumnType(DataElementInfoTypes.Number, dataLists, variableLists);
    }

    public static string[] GetListNamesContainingBooleanColumns(bool dataLists = true, bool variableLists = true)
    {
        return GetListNamesContainingColumnType(DataElementInfoTypes.Boolean, dataLists, variableLists);
    }

    /// <summary>
    /// Same variable-list and data-list rule as GetListNames, without a dataflow switch. A list
    /// must also have at least one column of the requested type. Both flags false returns an empty
    /// array without reading the package.
    /// </summary>
    public static string[] GetListNamesContainingColumnType(DataElementInfoTypes type, bool dataLists = true, bool variableLists = true)
    {
        if (dataLists || variableLists)
        {
            DataInfo data = GetPackageData();
            if (data != null)
            {
                IEnumerable<ListElementInfo> lists = data.Elements.Where(e => e is ListElementInfo).Cast<ListElementInfo>();
                var names = new List<string>();
                foreach (ListElementInfo list in lists)
                {
                    if (list is ObdenixListElementInfo)
                    {
                        if (!variableLists)
                        {
                            continue;
                        }
                    }
                    else if (!dataLists)
                    {
                        continue;
                    }
                    if (list.Columns.Any(c => c.DataType == type))
                    {
                        names.Add(list.Name);
                    }
                }
                names.Sort();
                return names.ToArray();
            }
        }
        return Array.Empty<string>();
    }

    public static string[] GetListStringColumnNames(string listName)
    {
        return GetListColumnNames(listName, DataElementInfoTypes.String);
    }

    public static string[] GetListNumberColumnNames(string listName)
    {
        return GetListColumnNames(listName, DataElementInfoTypes.Number);
    }

    public static string[] GetListBooleanColumnNames(string listName)
    {
        return GetListColumnNames(listName, DataElementInfoTypes.Boolean);
    }

    /// <summary>
    /// Takes the first list element with exactly this name. It returns the sorted names of its
    /// columns of the given type, or an empty array when the list is missing, has no columns or has
    /// none of that type.
    /// </summary>
    public static string[] GetListColumnNames(string listName, DataElementInfoTypes type)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            if (data.Elements.Where(e => e is ListElementInfo && e.Name == listName).FirstOrDefault() is ListElementInfo list && list.Columns.Count > 0)
            {
                string[] names = list.Columns.Where(i => i.DataType == type).Select(i => i.Name).ToArray();
                if (names.Length != 0)
                {
                    Array.Sort(names);
                    return names;
                }
            }
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Maps each column name of the named list to the CLR type of its data type. ToDictionary
    /// throws ArgumentException if two columns share a name. A missing or column-less list gives an
    /// empty dictionary.
    /// </summary>
    public static IReadOnlyDictionary<string, Type> GetListColumnTypeMap(string listName)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            if (data.Elements.Where(e => e is ListElementInfo && e.Name == listName).FirstOrDefault() is ListElementInfo list && list.Columns.Count > 0)
            {
                return list.Columns
                    .OrderBy(c => c.Name)
                    .ToDictionary(c => c.Name, c => DataElementInfoTypeExtensions.ToType(c.DataType));
            }
        }
        return new Dictionary<string, Type>();
    }

    /// <summary>
    /// OfType&lt;T&gt; includes subclasses of T. Names are sorted with the default string comparer,
    /// and an empty array comes back when there is no data.
    /// </summary>
    public static string[] GetDataElementNamesOfType<T>() where T : DataElementInfo
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            return data.Elements.OfType<T>().Select(e => e.Name).OrderBy(e => e).ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Returns the first element of type T, subclasses included, whose name matches exactly, and
    /// null when there is none or no data.
    /// </summary>
    public static DataElementInfo GetDataElementOfTypeByName<T>(string name) where T : DataElementInfo
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            return data.Elements.OfType<T>().FirstOrDefault(e => e.Name == name);
        }
        return null;
    }

    /// <summary>
    /// Unlike the name helpers, this returns null rather than an empty array when there is no
    /// package data. A null predicate returns every element of type T.
    /// </summary>
    public static T[] GetDataElementsOfType<T>(Func<T, bool> predicate = null) where T : DataElementInfo
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            if (predicate != null)
            {
                return data.Elements.OfType<T>().Where(predicate).ToArray();
            }
            return data.Elements.OfType<T>().ToArray();
        }
        return null;
    }

    /// <summary>
    /// The `is T` test also accepts subclasses of T. Names come back sorted with the default string
    /// comparer.
    /// </summary>
    public static string[] GetDataElementNamesOfTypeOrBaseType<T>() where T : DataElementInfo
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            return data.Elements.Where(e => e is T).Select(e => e.Name).OrderBy(e => e).ToArray();
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Keeps only String, Number and Boolean columns, sorted by name. Columns of any other data
    /// type are dropped, and an empty array comes back when none remain.
    /// </summary>
    public static ListElementColumnInfo[] GetListColumns(string listName)
    {
        DataInfo data = GetPackageData();
        if (data != null)
        {
            if (data.Elements.Where(e => e is ListElementInfo && e.Name == listName).FirstOrDefault() is ListElementInfo list && list.Columns.Count > 0)
            {
                ListElementColumnInfo[] columns = list.Columns
                    .Where(c => c.DataType == DataElementInfoTypes.String
                        || c.DataType == DataElementInfoTypes.Number
                        || c.DataType == DataElementInfoTypes.Boolean)
                    .OrderBy(c => c.Name)
                    .ToArray();
                if (columns.Length != 0)
                {
                    return columns;
                }
            }
        }
        return Array.Empty<ListElementColumnInfo>();
    }

    /// <summary>
    /// Unlike the typed overload, this returns every String, Number and Boolean column name, sorted
    /// through GetListColumns.
    /// </summary>
    public static string[] GetListColumnNames(string listName)
    {
        return GetListColumns(listName).Select(c => c.Name).ToArray();
    }

    /// <summary>
    /// Accepts only the exact, case-sensitive strings "MSSQL", "ORACLE" and "ODBC". Any other
    /// value, "mssql" included, throws BlockException, as does a null result from GetAllOfType.
    /// Each connection becomes an option with its Name as label and its Id as value.
    /// </summary>
    public static OptionList GetConnectionsOfType(string connectionType)
    {
        ConnectionInfoCollection connections = null;
        if (connectionType == "MSSQL")
        {
            connections = ConnectionManagerHelper.GetAllOfType(typeof(SqlServerConnectionInfo), ObdenixProject.Package);
        }
        else if (connectionType == "ORACLE")
        {
            connections = ConnectionManagerHelper.GetAllOfType(typeof(OracleConnectionInfo), ObdenixProject.Package);
        }
        else if (connectionType == "ODBC")
        {
            connections = ConnectionManagerHelper.GetAllOfType(typeof(GenericOdbcConnectionInfo), ObdenixProject.Package);
        }
        if (connections == null)
        {
            throw new BlockException("Wrong connection type for block defined.");
        }
        var options = new OptionList();
        foreach (ConnectionInfo connection in connections)
        {
            options.Add(connection.Name, connection.Id);
        }
        return options;
    }

    /// <summary>
    /// Chooses by the element's generic value type: string gives "String", double gives "Number"
    /// and bool gives "Boolean". Any other element gives an empty string.
    /// </summary>
    public static string GetOutputTypeForColumnType(DataElementInfo column)
    {
        if (column is DataElementInfo<string>)
        {
            return "String";
        }
        if (column is DataElementInfo<double>)
        {
            return "Number";
        }
        if (column is DataElementInfo<bool>)
        {
            return "Boolean";
        }
        return string.Empty;
    }

    /// <summary>
    /// Same three mappings as above, but any other type gives an empty string.
    /// ConvertTypeToCheckType instead falls back to "String".
    /// </summary>
    public static string GetOutputTypeForParameterType(Type dataType)
    {
        if (dataType == typeof(string))
        {
            return "String";
        }
        if (dataType == typeof(double))
        {
            return "Number";
        }
        if (dataType == typeof(bool))
        {
            return "Boolean";
        }
        return string.Empty;
    }

    /// <summary>
    /// The single-value form does not split on '~'. The whole string is converted, so
    /// "1~2".SplitData&lt;int&gt;() fails in ChangeType, while a null string yields default(T).
    /// </summary>
    public static T SplitData<T>(this string data)
    {
        return SplitData<T>(data, default(T));
    }

    public static T SplitData<T>(this string data, T defaultValue)
    {
        T value = defaultValue;
        if (data != null)
        {
            value = ConvertTo<T>(data);
        }
        return value;
    }

    public static (T1 part1, T2 part2) SplitData<T1, T2>(this string data)
    {
        return SplitData<T1, T2>(data, default(T1), default(T2));
    }

    /// <summary>
    /// Splits on '~' and keeps empty entries. Missing trailing parts keep their defaults, and extra
    /// parts are ignored. Example: "5~abc~x" as &lt;int, string&gt; gives (5, "abc"), and "5" gives
    /// (5, null).
    /// </summary>
    public static (T1 part1, T2 part2) SplitData<T1, T2>(this string data, T1 defaultValue1, T2 defaultValue2)
    {
        T1 value1 = defaultValue1;
        T2 value2 = defaultValue2;
        if (data != null)
        {
            string[] parts = data.Split('~', StringSplitOptions.None);
            if (parts.Length > 0) value1 = ConvertTo<T1>(parts[0]);
            if (parts.Length > 1) value2 = ConvertTo<T2>(parts[1]);
        }
        return (value1, value2);
    }

    public static (T1 part1, T2 part2, T3 part3) SplitData<T1, T2, T3>(this string data)
    {
        return SplitData<T1, T2, T3>(data, default(T1), default(T2), default(T3));
    }

    /// <summary>
    /// An empty middle part is still converted. "a~~1" as &lt;string, string, int&gt; gives ("a",
    /// "", 1), but as &lt;string, int, int&gt; the empty part makes ChangeType throw
    /// FormatException.
    /// </summary>
    public static (T1 part1, T2 part2, T3 part3) SplitData<T1, T2, T3>(this string data, T1 defaultValue1, T2 defaultValue2, T3 defaultValue3)
    {
        T1 value1 = defaultValue1;
        T2 value2 = defaultValue2;
        T3 value3 = defaultValue3;
        if (data != null)
        {
            string[] parts = data.Split('~', StringSplitOptions.None);
            if (parts.Length > 0) value1 = ConvertTo<T1>(parts[0]);
            if (parts.Length > 1) value2 = ConvertTo<T2>(parts[1]);
            if (parts.Length > 2) value3 = ConvertTo<T3>(parts[2]);
        }
        return (value1, value2, value3);
    }

    public static (T1 part1, T2 part2, T3 part3, T4 part4) SplitData<T1, T2, T3, T4>(this string data)
    {
        return SplitData<T1, T2, T3, T4>(data, default(T1), default(T2), default(T3), default(T4));
    }

    /// <summary>
    /// Same positional rule for four parts: part n is converted only when the split produced at
    /// least n entries, and a null string returns all four defaults unchanged.
    /// </summary>
    public static (T1 part1, T2 part2, T3 part3, T4 part4) SplitData<T1, T2, T3, T4>(this string data, T1 defaultValue1, T2 defaultValue2, T3 defaultValue3, T4 defaultValue4)
    {
        T1 value1 = defaultValue1;
        T2 value2 = defaultValue2;
        T3 value3 = defaultValue3;
        T4 value4 = defaultValue4;
        if (data != null)
        {
            string[] parts = data.Split('~', StringSplitOptions.None);
            if (parts.Length > 0) value1 = ConvertTo<T1>(parts[0]);
            if (parts.Length > 1) value2 = ConvertTo<T2>(parts[1]);
            if (parts.Length > 2) value3 = ConvertTo<T3>(parts[2]);
            if (parts.Length > 3) value4 = ConvertTo<T4>(parts[3]);
        }
        return (value1, value2, value3, value4);
    }

    public static (T1 part1, T2 part2, T3 part3, T4 part4, T5 part5) SplitData<T1, T2, T3, T4, T5>(this string data)
    {
        return SplitData<T1, T2, T3, T4, T5>(data, default(T1), default(T2), default(T3), default(T4), default(T5));
    }

    /// <summary>
    /// Five-part form. Conversion runs left to right, so a part that fails to convert throws before
    /// the parts after it are read.
    /// </summary>
    public static (T1 part1, T2 part2, T3 part3, T4 part4, T5 part5) SplitData<T1, T2, T3, T4, T5>(this string data, T1 defaultValue1, T2 defaultValue2, T3 defaultValue3, T4 defaultValue4, T5 defaultValue5)
    {
        T1 value1 = defaultValue1;
        T2 value2 = defaultValue2;
        T3 value3 = defaultValue3;
        T4 value4 = defaultValue4;
        T5 value5 = defaultValue5;
        if (data != null)
        {
            string[] parts = data.Split('~', StringSplitOptions.None);
            if (parts.Length > 0) value1 = ConvertTo<T1>(parts[0]);
            if (parts.Length > 1) value2 = ConvertTo<T2>(parts[1]);
            if (parts.Length > 2) value3 = ConvertTo<T3>(parts[2]);
            if (parts.Length > 3) value4 = ConvertTo<T4>(parts[3]);
            if (parts.Length > 4) value5 = ConvertTo<T5>(parts[4]);
        }
        return (value1, value2, value3, value4, value5);
    }

    public static (T1 part1, T2 part2, T3 part3, T4 part4, T5 part5, T6 part6, T7 part7) SplitData<T1, T2, T3, T4, T5, T6, T7>(this string data)
    {
        return SplitData<T1, T2, T3, T4, T5, T6, T7>(data, default(T1), default(T2), default(T3), default(T4), default(T5), default(T6), default(T7));
    }

    /// <summary>
    /// Seven-part form: parts beyond the seventh are ignored, and parts that are missing keep the
    /// caller's defaults.
    /// </summary>
    public static (T1 part1, T2 part2, T3 part3, T4 part4, T5 part5, T6 part6, T7 part7) SplitData<T1, T2, T3, T4, T5, T6, T7>(this string data, T1 defaultValue1, T2 defaultValue2, T3 defaultValue3, T4 defaultValue4, T5 defaultValue5, T6 defaultValue6, T7 defaultValue7)
    {
        T1 value1 = defaultValue1;
        T2 value2 = defaultValue2;
        T3 value3 = defaultValue3;
        T4 value4 = defaultValue4;
        T5 value5 = defaultValue5;
        T6 value6 = defaultValue6;
        T7 value7 = defaultValue7;
        if (data != null)
        {
            string[] parts = data.Split('~', StringSplitOptions.None);
            if (parts.Length > 0) value1 = ConvertTo<T1>(parts[0]);
            if (parts.Length > 1) value2 = ConvertTo<T2>(parts[1]);
            if (parts.Length > 2) value3 = ConvertTo<T3>(parts[2]);
            if (parts.Length > 3) value4 = ConvertTo<T4>(parts[3]);
            if (parts.Length > 4) value5 = ConvertTo<T5>(parts[4]);
            if (parts.Length > 5) value6 = ConvertTo<T6>(parts[5]);
            if (parts.Length > 6) value7 = ConvertTo<T7>(parts[6]);
        }
        return (value1, value2, value3, value4, value5, value6, value7);
    }

    public static (T1 part1, T2 part2, T3 part3, T4 part4, T5 part5, T6 part6) SplitData<T1, T2, T3, T4, T5, T6>(this string data)
    {
        return SplitData<T1, T2, T3, T4, T5, T6>(data, default(T1), default(T2), default(T3), default(T4), default(T5), default(T6));
    }

    /// <summary>
    /// Six-part form with the same positional, empty-entry-keeping rules as the smaller overloads.
    /// </summary>
    public static (T1 part1, T2 part2, T3 part3, T4 part4, T5 part5, T6 part6) SplitData<T1, T2, T3, T4, T5, T6>(this string data, T1 defaultValue1, T2 defaultValue2, T3 defaultValue3, T4 defaultValue4, T5 defaultValue5, T6 defaultValue6)
    {
        T1 value1 = defaultValue1;
        T2 value2 = defaultValue2;
        T3 value3 = defaultValue3;
        T4 value4 = defaultValue4;
        T5 value5 = defaultValue5;
        T6 value6 = defaultValue6;
        if (data != null)
        {
            string[] parts = data.Split('~', StringSplitOptions.None);
            if (parts.Length > 0) value1 = ConvertTo<T1>(parts[0]);
            if (parts.Length > 1) value2 = ConvertTo<T2>(parts[1]);
            if (parts.Length > 2) value3 = ConvertTo<T3>(parts[2]);
            if (parts.Length > 3) value4 = ConvertTo<T4>(parts[3]);
            if (parts.Length > 4) value5 = ConvertTo<T5>(parts[4]);
            if (parts.Length > 5) value6 = ConvertTo<T6>(parts[5]);
        }
        return (value1, value2, value3, value4, value5, value6);
    }

    public static (T1 part1, T2 part2, T3 part3, T4 part4, T5 part5, T6 part6, T7 part7, T8 part8) SplitData<T1, T2, T3, T4, T5, T6, T7, T8>(this string data)
    {
        return SplitData<T1, T2, T3, T4, T5, T6, T7, T8>(data, default(T1), default(T2), default(T3), default(T4), default(T5), default(T6), default(T7), default(T8));
    }

    /// <summary>
    /// Eight-part form, the widest here. A string with more than eight '~'-separated parts silently
    /// loses the extras.
    /// </summary>
    public static (T1 part1, T2 part2, T3 part3, T4 part4, T5 part5, T6 part6, T7 part7, T8 part8) SplitData<T1, T2, T3, T4, T5, T6, T7, T8>(this string data, T1 defaultValue1, T2 defaultValue2, T3 defaultValue3, T4 defaultValue4, T5 defaultValue5, T6 defaultValue6, T7 defaultValue7, T8 defaultValue8)
    {
        T1 value1 = defaultValue1;
        T2 value2 = defaultValue2;
        T3 value3 = defaultValue3;
        T4 value4 = defaultValue4;
        T5 value5 = defaultValue5;
        T6 value6 = defaultValue6;
        T7 value7 = defaultValue7;
        T8 value8 = defaultValue8;
        if (data != null)
        {
            string[] parts = data.Split('~', StringSplitOptions.None);
            if (parts.Length > 0) value1 = ConvertTo<T1>(parts[0]);
            if (parts.Length > 1) value2 = ConvertTo<T2>(parts[1]);
            if (parts.Length > 2) value3 = ConvertTo<T3>(parts[2]);
            if (parts.Length > 3) value4 = ConvertTo<T4>(parts[3]);
            if (parts.Length > 4) value5 = ConvertTo<T5>(parts[4]);
            if (parts.Length > 5) value6 = ConvertTo<T6>(parts[5]);
            if (parts.Length > 6) value7 = ConvertTo<T7>(parts[6]);
            if (parts.Length > 7) value8 = ConvertTo<T8>(parts[7]);
        }
        return (value1, value2, value3, value4, value5, value6, value7, value8);
    }

    /// <summary>
    /// Convert.ChangeType parses with the current culture, so decimal and group separators in
    /// numbers follow the user's settings. Enum and Nullable targets are not handled by ChangeType
    /// and throw InvalidCastException. Text that cannot be parsed throws FormatException.
    /// </summary>
    public static T ConvertTo<T>(string value)
    {
        return (T)Convert.ChangeType(value, typeof(T));
    }
}
