/*
 * Checks whether a name chosen in the designer refers to something that exists in the current
 * project: a connection of a given kind, a list, runtime property, function, flow, time element,
 * variable, screen, screen group or screen control. Each method returns false for an empty main
 * name or a null lookup result, and otherwise tests membership in the names a helper returns. The
 * screen checks search the package read from ObdenixProject.Package.
 */
using System.Linq;
using Obdenix.Designer;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// The lookup helper is called again on every check; nothing is cached in this class.
    /// </summary>
    internal static class ValidationHelper
    {
        /// <summary>
        /// Checks the name against the values, not the keys, of the collection ConnectionHelper
        /// returns for SQL Server connections, and how names are compared depends on that
        /// collection. The seven connection checks below follow the same pattern, each for its own
        /// connection kind.
        /// </summary>
        public static bool IsSqlServerConnectionValid(string connection)
        {
            if (connection.IsNotNullOrEmpty() && ConnectionHelper.GetSqlServerConnections()?.Values?.Contains(connection) == true)
            {
                return true;
            }
            return false;
        }

        public static bool IsOracleConnectionValid(string connection)
        {
            if (connection.IsNotNullOrEmpty() && ConnectionHelper.GetOracleConnections()?.Values?.Contains(connection) == true)
            {
                return true;
            }
            return false;
        }

        public static bool IsOdbcConnectionValid(string connection)
        {
            if (connection.IsNotNullOrEmpty() && ConnectionHelper.GetOdbcConnections()?.Values?.Contains(connection) == true)
            {
                return true;
            }
            return false;
        }

        public static bool IsS7ConnectionValid(string connection)
        {
            if (connection.IsNotNullOrEmpty() && ConnectionHelper.GetS7Connections()?.Values?.Contains(connection) == true)
            {
                return true;
            }
            return false;
        }

        public static bool IsEthernetIpConnectionValid(string connection)
        {
            if (connection.IsNotNullOrEmpty() && ConnectionHelper.GetEthernetIpConnections()?.Values?.Contains(connection) == true)
            {
                return true;
            }
            return false;
        }

        public static bool IsOpcUaConnectionValid(string connection)
        {
            if (connection.IsNotNullOrEmpty() && ConnectionHelper.GetOpcUaConnections()?.Values?.Contains(connection) == true)
            {
                return true;
            }
            return false;
        }

        public static bool IsMqttConnectionValid(string connection)
        {
            if (connection.IsNotNullOrEmpty() && ConnectionHelper.GetMqttConnections()?.Values?.Contains(connection) == true)
            {
                return true;
            }
            return false;
        }

        public static bool IsModbusConnectionValid(string connection)
        {
            if (connection.IsNotNullOrEmpty() && ConnectionHelper.GetModbusConnections()?.Values?.Contains(connection) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The two flags pass straight through to DataHelper.GetListNames and choose which kinds of
        /// lists are collected. A null result counts as not found.
        /// </summary>
        public static bool IsListValid(string list, bool dataLists, bool variableLists)
        {
            if (list.IsNotNullOrEmpty())
            {
                var lists = DataHelper.GetListNames(dataLists, variableLists, true, null);
                return lists?.Contains(list) ?? false;
            }
            return false;
        }

        /// <summary>
        /// Checks against names the caller already holds, using the default case-sensitive string
        /// equality. A null or empty array gives false.
        /// </summary>
        public static bool IsListValid(string list, string[] lists)
        {
            if (list.IsNotNullOrEmpty() && lists?.Length > 0)
            {
                return lists.Contains(list);
            }
            return false;
        }

        public static bool IsRuntimePropertyValid(string property)
        {
            if (property.IsNotNullOrEmpty())
            {
                var properties = RuntimeDataHelper.GetPropertyNames();
                return properties?.Contains(property) ?? false;
            }
            return false;
        }

        /// <summary>
        /// withReturnValue passes Presence.Required instead of Presence.Optional as the last
        /// argument of GetFunctionScriptNames, which changes which functions are accepted. Without
        /// it, Presence.Optional is passed in both positions.
        /// </summary>
        public static bool IsFunctionValid(string func, bool withReturnValue)
        {
            if (func.IsNotNullOrEmpty())
            {
                var funcs = DataHelper.GetFunctionScriptNames(true, Presence.Optional, withReturnValue ? Presence.Required : Presence.Optional);
                return funcs?.Contains(func) ?? false;
            }
            return false;
        }

        public static bool IsDialogFunctionValid(string func)
        {
            if (func.IsNotNullOrEmpty())
            {
                // Passes Presence.None in both positions, so the accepted set of names differs
                // from the one IsFunctionValid checks.
                var funcs = DataHelper.GetFunctionScriptNames(true, Presence.None, Presence.None);
                return funcs?.Contains(func) ?? false;
            }
            return false;
        }

        public static bool IsFlowValid(string flow)
        {
            if (flow.IsNotNullOrEmpty())
            {
                var flows = DataHelper.GetFlows();
                return flows?.Contains(flow) ?? false;
            }
            return false;
        }

        public static bool IsTimeElementValid(string timeElement)
        {
            if (timeElement.IsNotNullOrEmpty())
            {
                var timeElements = DataHelper.GetTimeElements();
                return timeElements?.Contains(timeElement) ?? false;
            }
            return false;
        }

        /// <summary>
        /// The primitive, number, string and boolean checks differ only in which DataHelper name
        /// list they search; a null list gives false.
        /// </summary>
        public static bool IsVariableValid(string variable)
        {
            if (variable.IsNotNullOrEmpty())
            {
                var variables = DataHelper.GetPrimitiveVariableNames();
                return variables?.Contains(variable) ?? false;
            }
            return false;
        }

        public static bool IsNumberVariableValid(string variable)
        {
            if (variable.IsNotNullOrEmpty())
            {
                var variables = DataHelper.GetNumberVariableNames();
                return variables?.Contains(variable) ?? false;
            }
            return false;
        }

        public static bool IsStringVariableValid(string variable)
        {
            if (variable.IsNotNullOrEmpty())
            {
                var variables = DataHelper.GetStringVariableNames();
                return variables?.Contains(variable) ?? false;
            }
            return false;
        }

        public static bool IsBooleanVariableValid(string variable)
        {
            if (variable.IsNotNullOrEmpty())
            {
                var variables = DataHelper.GetBooleanVariableNames();
                return variables?.Contains(variable) ?? false;
            }
            return false;
        }

        /// <summary>
        /// Screens are found by Title using case-sensitive equality. A missing package or an empty
        /// screen name gives false.
        /// </summary>
        public static bool IsScreenValid(string screen)
        {
            var package = GetPackage();
            if (package != null && screen.IsNotNullOrEmpty() && package.Screens.FirstOrDefault(s => s.Title?.Equals(screen) ?? false) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the screen name is checked for emptiness. The group name goes straight to
        /// Groups.Get, and any non-null result counts as valid.
        /// </summary>
        public static bool IsScreenGroupValid(string screen, string group)
        {
            var package = GetPackage();
            if (package != null && screen.IsNotNullOrEmpty())
            {
                var scr = package.Screens.FirstOrDefault(s => s.Title?.Equals(screen) ?? false);
                if (scr != null && scr.Groups.Get(group) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When templateControl is empty (the default), control is looked up among the screen's own
        /// Controls. Otherwise the named template control must be a ListView2Info, TileView2Info or
        /// TileInfo, and control is searched in its Template.Controls; a template of another type,
        /// or one not found, gives false. Example: IsScreenControlValid('Main','Label1','List1')
        /// succeeds only if List1 on Main is one of those three types and its template holds
        /// Label1.
        /// </summary>
        public static bool IsScreenControlValid(string screen, string control, string templateControl = "")
        {
            var package = GetPackage();
            if (package != null && screen.IsNotNullOrEmpty() && control.IsNotNullOrEmpty())
            {
                var scr = package.Screens.FirstOrDefault(s => s.Title?.Equals(screen) ?? false);
                if (scr != null)
                {
                    ControlInfo template = null;
                    ControlInfo ctrl = null;
                    if (templateControl.IsNotNullOrEmpty())
                    {
                        template = scr.Controls.FirstOrDefault(c => c.Name?.Equals(templateControl) ?? false);
                        if (template is ListView2Info listView)
                        {
                            ctrl = listView.Template.Controls.FirstOrDefault(c => c.Name?.Equals(control) ?? false);
                        }
                        else if (template is TileView2Info tileView)
                        {
                            ctrl = tileView.Template.Controls.FirstOrDefault(c => c.Name?.Equals(control) ?? false);
                        }
                        else if (template is TileInfo tile)
                        {
                            ctrl = tile.Template.Controls.FirstOrDefault(c => c.Name?.Equals(control) ?? false);
                        }
                    }
                    else
                    {
                        ctrl = scr.Controls.FirstOrDefault(c => c.Name?.Equals(control) ?? false);
                    }
                    if (ctrl != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads ObdenixProject.Package on each call, so checks see the package that is current at
        /// that moment; a null package makes every screen check return false.
        /// </summary>
        private static PackageInfo GetPackage()
        {
            return ObdenixProject.Package;
        }
    }
}
