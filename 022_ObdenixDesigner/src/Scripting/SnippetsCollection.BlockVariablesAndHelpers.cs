/*
 * Builds and supports the scripting snippet tree. UpdateBlockVariables rebuilds the block-variable
 * branch from the workspace's variables. The private helpers turn reflected mock types, list
 * columns and method signatures into ordered snippet entries, sample Lua text and block type
 * names. Member and property ordering share one pattern: attributes either fix an explicit number
 * or reset a running counter, and a SortedList with DuplicateKeyComparer keeps entries whose
 * numbers collide. The Run overloads chain snippet-adding functions and report the first positive
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Reflection;
using PropertyInfo = System.Reflection.PropertyInfo;
using MoonSharp.Interpreter;
using Obdenix.BuildingBlocks;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using Window = System.Windows.Window;

namespace Obdenix.Designer.Scripting
{
    internal partial class SnippetsCollection
    {
        /// <summary>
        /// Rebuilds the children of _blockVariablesItem from scratch on each call, so repeated
        /// calls do not pile up entries. It does nothing when the branch item or the workspace is
        /// null.
        /// </summary>
        public void UpdateBlockVariables(Workspace workspace)
        {
            if (_blockVariablesItem != null && workspace != null)
            {
                if (_blockVariablesItem.Children.Count > 0)
                {
                    _blockVariablesItem.Children.Clear();
                }
                foreach (var variable in workspace.GetAllVariables())
                {
                    // String, Number and Boolean variables get a typed group with extra editing
                    // blocks. Any other type, including an empty one, falls through to the plain
                    // get/set group below.
                    if (new[] { "String", "Number", "Boolean" }.Contains(variable.Type))
                    {
                        // Number maps to double, the same type the other block helpers in this
                        // class use for numbers.
                        var type = variable.Type == "String" ? typeof(string) : (variable.Type == "Boolean" ? typeof(bool) : typeof(double));
                        // Tag holds the variable's ID. Each child's Block string names the
                        // variable as name~type, e.g. variables_get|count~Number.
                        var group = new BlockLocalVariableSnippetNodeItem($"{variable.Name} ({variable.Type})", "Loc _General_BlocksForVariable_")
                        { ParentNode = _blockVariablesItem, Tag = variable.ID };
                        // Only the get block is given a DataType here; set blocks have none.
                        group.Children.Add(new BlockSnippetNodeItem("Loc _General_Get_2", "Loc _General_GetVariableBlock") { ParentNode = group, Block = $"variables_get|{variable.Name}~{variable.Type}", DataType = type });
                        group.Children.Add(new BlockSnippetNodeItem("Loc _General_Set_1_2", "Loc _General_SetVariableBlock") { ParentNode = group, Block = $"variables_set|{variable.Name}~{variable.Type}" });
                        if (variable.Type == "String")
                        {
                            // Strings also get an append block and numbers a change block, both
                            // built as XML by XmlBlocks from the variable.
                            group.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_Append", "Loc SnippetsCollection_AppendToVariableBlock") { ParentNode = group, Block = XmlBlocks.VariableAppendBlock(variable), DataType = typeof(string) });
                        }
                        else if (variable.Type == "Number")
                        {
                            group.Children.Add(new BlockSnippetNodeItem("Loc _General_Change_2", "Loc SnippetsCollection_ChangeVariableBlock") { ParentNode = group, Block = XmlBlocks.VariableChangeBlock(variable), DataType = typeof(double) });

                        }
                        _blockVariablesItem.Children.Add(group);
                    }
                    else
                    {
                        // The type suffix is dropped when Type is empty. A variable pos of type
                        // Table gives pos (Table) and variables_get|pos~Table, while an untyped
                        // count gives count and variables_get|count.
                        var shortName = !string.IsNullOrEmpty(variable.Type) ? $"{variable.Name} ({variable.Type})" : variable.Name;
                        var blockType = !string.IsNullOrEmpty(variable.Type) ? $"{variable.Name}~{variable.Type}" : variable.Name;
                        // Unlike the typed group, this group carries a Block of its own, the same
                        // get block as its first child.
                        var group = new BlockGroupSnippetNodeItem(shortName, "Loc _General_BlocksForVariable_") { ParentNode = _blockVariablesItem, Block = $"variables_get|{blockType}" };
                        group.Children.Add(new BlockSnippetNodeItem("Loc _General_Get_1", "Loc _General_GetVariableBlock") { ParentNode = group, Block = $"variables_get|{blockType}" });
                        group.Children.Add(new BlockSnippetNodeItem("Loc _General_Set_1_2", "Loc _General_SetVariableBlock") { ParentNode = group, Block = $"variables_set|{blockType}" });
                        _blockVariablesItem.Children.Add(group);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a space before every uppercase letter and every underscore after the first
        /// character, keeping the underscore. MyValue_x becomes My Value _x, and ID becomes I D.
        /// Null, empty or whitespace-only input gives an empty string.
        /// </summary>
        private static string CamelCaseToSpaces(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }
            var output = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                var c = input[i];
                if (i > 0 && char.IsUpper(c))
                {
                    output.Append(' ').Append(c);
                }
                else if (i > 0 && (c == '_'))
                {
                    output.Append(' ').Append(c);
                }
                else
                {
                    output.Append(c);
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// Produces a placeholder argument list with one entry per parameter: '' for strings, empty
        /// otherwise. It then cuts the final comma and space, so two string parameters give '', ''
        /// and a single int parameter gives an empty string.
        /// </summary>
        private static string GetCommasForParameterCount(ParameterInfo[] parameters)
        {
            var commas = "";
            foreach (var param in parameters)
            {
                if (param.ParameterType == typeof(string))
                {
                    commas += "'',";
                }
                else
                {
                    commas += ",";
                }
                commas += " ";
            }
            // An empty parameter list returns early so the Substring below never gets a negative
            // length.
            if (commas.Length == 0)
            {
                return commas;
            }
            return commas.Substring(0, commas.Length - 2);
        }

        /// <summary>
        /// Builds a one-line call example from the lower-cased method name and typed placeholder
        /// values. A method Send(string, int) gives send('placeholder', 0), and parameter types not
        /// listed leave a blank slot.
        /// </summary>
        private static string GetSimpleExampleForMethod(MethodInfo mi)
        {
            var result = mi.Name.ToLowerInvariant() + "(";
            foreach (var param in mi.GetParameters())
            {
                if (param.ParameterType == typeof(string))
                {
                    result += "'placeholder'";
                }
                else if (param.ParameterType == typeof(int))
                {
                    result += "0";
                }
                else if (param.ParameterType == typeof(double))
                {
                    result += "0.0";
                }
                else if (param.ParameterType == typeof(bool))
                {
                    result += "false";
                }
                else
                {
                    result += " ";
                }
                result += ", ";
            }
            // With no parameters there is no trailing comma to cut, so the call is just closed.
            if (mi.GetParameters().Length == 0)
            {
                return result + ")";
            }
            return result.Substring(0, result.Length - 2) + ")";
        }

        /// <summary>
        /// Adds one property per column of listElement to elementItem and returns that same item
        /// for chaining. A null listElement leaves the item unchanged. Each snippet is made by
        /// filling a format with the column name.
        /// </summary>
        private SnippetNodeItem AddProperties(SnippetNodeItem elementItem, string description, ListElementInfo listElement, string snippetFormat, string snippetFormatAlternative = null, string edgeBoxName = null, SnippetScope scope = SnippetScope.Both)
        {
            if (listElement != null)
            {
                foreach (var column in listElement.Columns)
                {
                    var columnName = column.Name;

                    // Column names that fail NameHelper's check cannot follow a dot, so a format
                    // ending in .{0} is rewritten to bracket indexing. For example, row.{0} is cut
                    // to row, then row{0} is filled with ['my col'] for a column named my col.
                    if (!NameHelper.IsValidIdentifierName(columnName) && snippetFormat != null && snippetFormat.EndsWith(".{0}"))
                    {
                        // TrimEnd with a character array strips any trailing run of '.', '{', '0'
                        // and '}' characters, not only the exact .{0} suffix.
                        var bracketFormat = snippetFormat.TrimEnd(".{0}".ToCharArray());
                        bracketFormat += "{0}";
                        elementItem.AddProperty(columnName, description, bracketFormat.ReplaceWith($"['{columnName}']"), column, scope);
                        continue;
                    }
                    // Otherwise the alternative format is used only when one is given and
                    // ScriptHelper.IsIdentifier rejects the name; all other cases use
                    // snippetFormat.
                    var snippet = (snippetFormatAlternative == null || ScriptHelper.IsIdentifier(columnName)) ? snippetFormat.ReplaceWith(columnName) : snippetFormatAlternative.ReplaceWith(columnName);

                    elementItem.AddProperty(columnName, description, snippet, column, scope);
                }
            }
            return elementItem;
        }

        /// <summary>
        /// Adds a ScriptBox-only method entry for each column whose DataType matches, with the
        /// return type derived from that data type. listElement must not be null here.
        /// </summary>
        private SnippetNodeItem AddPropertiesOfType(SnippetNodeItem elementItem, DataElementInfoTypes dataType, ListElementInfo listElement, string snippetFormat)
        {
            foreach (var column in listElement.Columns.Where(c => c.DataType == dataType))
            {
                elementItem.AddMethod(column.Name, elementItem.Description, snippetFormat.ReplaceWith(column.Name), SnippetScope.ScriptBox, dataType.ToReturnType());
            }
            return elementItem;
        }

        /// <summary>
        /// Works like the overload above but covers every column, each typed as returning Number
        /// regardless of the column's data type.
        /// </summary>
        private SnippetNodeItem AddPropertiesOfType(SnippetNodeItem elementItem, ListElementInfo listElement, string snippetFormat)
        {
            foreach (var column in listElement.Columns)
            {
                elementItem.AddMethod(column.Name, elementItem.Description, snippetFormat.ReplaceWith(column.Name), SnippetScope.ScriptBox, ReturnType.Number);
            }
            return elementItem;
        }

        /// <summary>
        /// Calls addFunc only when checkFunc is absent or returns true, and passes its count
        /// through. A null addFunc or a failed check yields 0.
        /// </summary>
        private static int Run(Func<int> addFunc, Func<bool> checkFunc)
        {
            if (addFunc != null && (checkFunc == null || checkFunc()))
            {
                return addFunc();
            }
            return 0;
        }

        /// <summary>
        /// Tries each function in order and returns the first positive count, so later functions
        /// are not invoked once one succeeds. Null entries and zero or negative results move on to
        /// the next function; 0 means none produced anything.
        /// </summary>
        private static int Run(params Func<int>[] addFuncs)
        {
            if (addFuncs != null && addFuncs.Length > 0)
            {
                foreach (var addFunc in addFuncs)
                {
                    var writeResult = addFunc?.Invoke() ?? 0;
                    if (writeResult > 0)
                    {
                        return writeResult;
                    }
                }
            }
            return 0;
        }

        internal enum AdditionalData
        {
            Mqqt,
            AzureIotHubMessage,
            AzureIotHubDirect,
            AzureEventHubMessage
        }

        /// <summary>
        /// Returns a member's sort number. An explicit MockMemberOrder value is returned as is and
        /// leaves the counter alone. A MockMemberOrderBase value resets the counter to that value,
        /// and any other member takes the counter plus one. Starting at 0, members marked none,
        /// base 100, none, order 5 and none get 1, 100, 101, 5 and 102. A null member gives 0.
        /// </summary>
        private static int GetMockMemberOrder(MemberInfo memberInfo, ref int nextOrderNumber)
        {
            if (memberInfo != null)
            {
                var orderAttribute = memberInfo.GetCustomAttribute<MockMemberOrderAttribute>();
                if (orderAttribute != null)
                {
                    return orderAttribute.Value;
                }

                var orderBaseAttribute = memberInfo.GetCustomAttribute<MockMemberOrderBaseAttribute>();
                if (orderBaseAttribute != null)
                {
                    nextOrderNumber = orderBaseAttribute.Value;
                }
                else
                {
                    ++nextOrderNumber;
                }
                return nextOrderNumber;
            }
            return 0;
        }

        /// <summary>
        /// Same numbering scheme as GetMockMemberOrder, using the property-specific order
        /// attributes.
        /// </summary>
        private static int GetMockPropertyOrder(PropertyInfo propertyInfo, ref int nextPropertyOrderN)
        {
            if (propertyInfo != null)
            {
                var orderAttribute = propertyInfo.GetCustomAttribute<MockPropertyOrderAttribute>();
                if (orderAttribute != null)
                {
                    return orderAttribute.Value;
                }
                var orderBaseAttribute = propertyInfo.GetCustomAttribute<MockPropertyOrderBaseAttribute>();
                if (orderBaseAttribute != null)
                {
                    nextPropertyOrderN = orderBaseAttribute.Value;
                }
                else
                {
                    ++nextPropertyOrderN;
                }
                return nextPropertyOrderN;
            }
            return 0;
        }

        /// <summary>
        /// At each step the block-specific attribute wins over the general property one.
        /// MockBlockPropertyOrder and then MockPropertyOrder act as fixed values.
        /// MockBlockPropertyOrderBase and then MockPropertyOrderBase reset the counter. Otherwise
        /// the counter is incremented.
        /// </summary>
        private static int GetMockBlockPropertyOrder(PropertyInfo propertyInfo, ref int nextPropertyOrderN)
        {
            if (propertyInfo != null)
            {
                var blockOrderAttribute = propertyInfo.GetCustomAttribute<MockBlockPropertyOrderAttribute>();
                if (blockOrderAttribute != null)
                {
                    return blockOrderAttribute.Value;
                }
                var orderAttribute = propertyInfo.GetCustomAttribute<MockPropertyOrderAttribute>();
                if (orderAttribute != null)
                {
                    return orderAttribute.Value;
                }

                var blockOrderBaseAttribute = propertyInfo.GetCustomAttribute<MockBlockPropertyOrderBaseAttribute>();
                if (blockOrderBaseAttribute != null)
                {
                    nextPropertyOrderN = blockOrderBaseAttribute.Value;
                }
                else
                {
                    var orderBaseAttribute = propertyInfo.GetCustomAttribute<MockPropertyOrderBaseAttribute>();
                    if (orderBaseAttribute != null)
                    {
                        nextPropertyOrderN = orderBaseAttribute.Value;
                    }
                    else
                    {
                        nextPropertyOrderN++;
                    }
                }
                return nextPropertyOrderN;
            }
            return 0;
        }

        /// <summary>
        /// Returns the mock's public instance members in display order. Members are filtered,
        /// placed properties-first within each class, and numbered from the most basic class down
        /// to mockType, so inherited members come first unless attributes set other numbers.
        /// </summary>
        private static IEnumerable<MemberInfo> GetSortedMembers(Type mockType)
        {
            var mockMembers = mockType.GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(mb =>
                {
                    // Drops members declared by object, special-name members such as property
                    // accessors and operator methods, constructors, and anything marked
                    // MockMemberIgnore.
                    if (mb.DeclaringType == typeof(object))
                    {
                        return false;
                    }
                    if (mb is PropertyInfo method && method.IsSpecialName)
                    {
                        return false;
                    }
                    if (mb is ConstructorInfo)
                    {
                        return false;
                    }
                    if (mb is MethodInfo mi)
                    {
                        if (mi.IsSpecialName || mi.IsConstructor)
                        {
                            return false;
                        }
                    }
                    if (mb.GetCustomAttribute<MockMemberIgnoreAttribute>() != null)
                    {
                        return false;
                    }
                    return true;
                })
                .ToArray();

            // MemberTypeComparer puts properties before methods and otherwise orders by metadata
            // token, which fixes the sequence in which the counter below hands out numbers.
            Array.Sort(mockMembers, new MemberTypeComparer());

            var sortedMembersByOrder = new SortedList<int, MemberInfo>(new DuplicateKeyComparer<int>());

            var nextOrderNumber = 0;

            // Collects mockType and its base classes up to but excluding object, then reverses the
            // list so the most basic class is numbered first.
            var types = new List<Type> { mockType };
            for (var type = mockType.BaseType; type != typeof(object); type = type.BaseType)
            {
                types.Add(type);
            }
            types.Reverse();

            foreach (var type in types)
            {
                // Only members declared by this exact type are taken, so each member is numbered
                // once, under its declaring class.
                foreach (var mockMember in mockMembers.Where(mb => mb.DeclaringType == type))
                {
                    int memberOrder = GetMockMemberOrder(mockMember, ref nextOrderNumber);
                    // DuplicateKeyComparer lets two members share a number without Add throwing.
                    sortedMembersByOrder.Add(memberOrder, mockMember);
                }
            }

            return sortedMembersByOrder.Values;
        }

        /// <summary>
        /// Numbers the given properties the same way for block display and skips those marked
        /// MockBlockMemberIgnore. Declaring types are processed in reverse order of first
        /// appearance in the input, so when derived-class properties come first, base-class
        /// properties get the lower numbers.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetBlockSortedProperties(IEnumerable<PropertyInfo> properties)
        {
            var sortedPropertiesByOrder = new SortedList<int, PropertyInfo>(new DuplicateKeyComparer<int>());
            var nextOrderNumber = 0;
            foreach (var classType in properties.Select(pi => pi.DeclaringType).Distinct().Reverse())
            {
                foreach (var property in properties.Where(pi => pi.DeclaringType == classType))
                {
                    if (property.GetCustomAttribute<MockBlockMemberIgnoreAttribute>() == null)
                    {
                        var order = GetMockBlockPropertyOrder(property, ref nextOrderNumber);
                        sortedPropertiesByOrder.Add(order, property);
                    }
                }
            }
            return sortedPropertiesByOrder.Values;
        }

        /// <summary>
        /// Maps a CLR or mock type to a block type name: the String, Boolean and Number names also
        /// used by UpdateBlockVariables, plus Visibility and Brush for the mocks. Unsupported types
        /// and null give null.
        /// </summary>
        private static string ConvertToBlockType(Type type)
        {
            if (type != null)
            {
                if (type == typeof(string))
                {
                    return "String";
                }
                if (type == typeof(bool))
                {
                    return "Boolean";
                }
                if (type == typeof(VisibilityMock))
                {
                    return "Visibility";
                }
                if (type == typeof(SolidColorBrushMock))
                {
                    return "Brush";
                }
                if (type.IsNumericType())
                {
                    return "Number";
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a type to the data type stored on block snippets. Numeric types collapse to double
        /// and the brush mock maps to the WPF Brush. Unlike in ConvertToBlockType, VisibilityMock
        /// has no mapping here and gives null.
        /// </summary>
        private static Type ConvertToBlockDataType(Type type)
        {
            if (type != null)
            {
                if (type == typeof(string) || type == typeof(bool))
                {
                    return type;
                }
                if (type == typeof(SolidColorBrushMock))
                {
                    return typeof(Brush);
                }
                if (type.IsNumericType())
                {
                    return typeof(double);
                }
            }
            return null;
        }

        /// <summary>
        /// Script-function parameter types map to the same three CLR types used for blocks; any
        /// other value gives null.
        /// </summary>
        private static Type ConvertToBlockDataType(FunctionScriptParameterType type)
        {
            if (type == FunctionScriptParameterType.String)
            {
                return typeof(string);
            }
            if (type == FunctionScriptParameterType.Number)
            {
                return typeof(double);
            }
            if (type == FunctionScriptParameterType.Boolean)
            {
                return typeof(bool);
            }
            return null;
        }

        /// <summary>
        /// Data element types map the same way; any other value gives null.
        /// </summary>
        private static Type ConvertToBlockDataType(DataElementInfoTypes type)
        {
            if (type == DataElementInfoTypes.String)
            {
                return typeof(string);
            }
            if (type == DataElementInfoTypes.Number)
            {
                return typeof(double);
            }
            if (type == DataElementInfoTypes.Boolean)
            {
                return typeof(bool);
            }
            return null;
        }

        /// <summary>
        /// Orders properties before methods. Any other pairing, including fields and two members of
        /// the same kind, falls back to ascending metadata token.
        /// </summary>
        public class MemberTypeComparer : IComparer<MemberInfo>
        {
            public int Compare(MemberInfo x, MemberInfo y)
            {
                if (x is PropertyInfo && y is MethodInfo)
                {
                    return -1;
                }
                else if (x is MethodInfo && y is PropertyInfo)
                {
                    return 1;
                }
                return x.MetadataToken - y.MetadataToken;
            }
        }

        /// <summary>
        /// Never reports equality, so SortedList accepts duplicate keys. As a result, lookups by
        /// key such as ContainsKey or IndexOfKey never match; callers here only read Values.
        /// </summary>
        public class DuplicateKeyComparer<T> : IComparer<T> where T : IComparable
        {
            public int Compare(T x, T y)
            {
                int result = x.CompareTo(y);

                if (result == 0)
                {
                    return -1;
                }

                return result;
            }
        }

        /// <summary>
        /// Builds a sample Lua script for an HTTP verb written with a capital first letter, e.g.
        /// Post. Only Post, Put and Patch, matched case-sensitively, add a body variable, a body
        /// argument and a Content-Type header entry.
        /// </summary>
        private string GetHttpRequest(string httpMethod, string conId)
        {
            var bodyCommand = string.Empty;
            var bodyParam = new StringBuilder();
            // With a connection ID the sample calls through connections.getfromid and uses a
            // relative path. Otherwise it calls http directly with an absolute sample URL, so for
            // Get the call line reads local result = http.get(<url>, header).
            var exEndpoint = string.IsNullOrEmpty(conId) ? "https://mysite.com/endpoint" : "/endpoint";

            if (!string.IsNullOrEmpty(conId))
                bodyParam.Append($"\r\nlocal result = connections.getfromid(\"{conId}\").{httpMethod.ToLower()}('{exEndpoint}', header");
            else
                bodyParam.Append($"\r\nlocal result = http.{httpMethod.ToLower()}('{exEndpoint}', header");

            var exampleHeader = string.Empty;

            if (httpMethod == "Post" || httpMethod == "Put" || httpMethod == "Patch")
            {
                bodyCommand =
                    $"\r\nlocal body = 'username=user&password=password' -- A body parameter is optional. You can also pass nil.";

                bodyParam.Append($", body");
                exampleHeader = $"{{name='Content-Type', value='application/json'}}, ";
            }
            bodyParam.Append(")");

            // Lines are joined with \r\n. The header table always includes the header2 sample
            // entry, preceded by the Content-Type entry for body verbs.
            var snippet = $"--Executes a Http {httpMethod} request" +
                $"\r\nlocal header = {{{exampleHeader}{{name='header2', value='value2'}}}} -- sending of a header is optional. You can also pass nil." +
                bodyCommand +
                bodyParam.ToString() +
                "\r\nlocal status = result.status -- receives the status code of the Http request\r\nlocal content = result.content -- receives the content of the Http request\r\n\r\n-- Example of how to use the status and content of the Http request\r\nif status == 200 then\r\n  obdenix.log('Status: Good')\r\n  obdenix.log(content)\r\nelse\r\n  obdenix.log('Status: Bad')\r\nend";

            return snippet;
        }

        /// <summary>
        /// Returns fixed sample Lua that sets proxy values and passes them to obdenix.setproxy in
        /// the order address, bypass list, skip-local flag, enabled flag. AppendLine ends each line
        /// with the environment newline.
        /// </summary>
        private string GetProxySnippet()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("-- Example proxy values");
            sb.AppendLine("local address = '127.0.0.1:8080'                -- proxy server host:port");
            sb.AppendLine("local bypass_list = 'localhost;127.0.0.1;*.example.com'  -- domains to skip proxy");
            sb.AppendLine("local skip_local = true                         -- skip proxy for local addresses");
            sb.AppendLine("local enabled = true                             -- enable or disable proxy");
            sb.AppendLine();
            sb.AppendLine("obdenix.setproxy(address, bypass_list, skip_local, enabled)");
            return sb.ToString();
        }
    }
}
