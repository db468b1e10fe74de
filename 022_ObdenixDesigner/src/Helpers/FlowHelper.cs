using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Provides specific helpers functions for the data model.
    /// </summary>
    /// <remarks>
    /// This class is intentionally seperated from <see cref="DataInfoExtensions"/>, because
    /// it requires further dependencies like the <see cref="MainWindow"/>.
    /// </remarks>
    public static class FlowHelper
    {
        /// <summary>
        /// Gets all special list names from a <see cref="PackageInfo" /> instance.
        /// </summary>
        /// <param name="package">The package.</param>
        public static IList<string> GetSpecialListNames(PackageInfo package)
        {
            // Only MQTT, OPC UA, Azure IoT Hub, Azure Event Hub and custom lists count as special
            // lists.
            var names = package.Data.GetListElements()
                .Where(e => e is MqttListElementInfo ||
                            e is OpcUaListElementInfo ||
                            e is AzureIoTHubListElementInfo ||
                            e is AzureEventHubListElementInfo ||
                            e is CustomListElementInfo)
                .Select(e => e.Name)
                .OrderBy(e => e)
                .ToList();

            // The list is already ordered by OrderBy, so this second sort leaves the same
            // ordering.
            names.Sort();
            return names;
        }

        /// <summary>
        /// Gets all list names from a <see cref="PackageInfo" /> instance, including queries and variables.
        /// </summary>
        /// <param name="package">The package.</param>
        public static IList<string> GetAllListNames(PackageInfo package)
        {
            var names = package.Data.GetListElementsIncludingQueryAndVariableLists()
                .Select(e => e.Name)
                .OrderBy(e => e)
                .ToList();

            names.Sort();
            return names;
        }

        /// <summary>
        /// Gets all list names from a <see cref="PackageInfo" /> instance.
        /// </summary>
        /// <param name="package">Gets all names from the package, or just the special lists, if the package is based on a native data block.</param>
        public static IList<string> GetAllOrSpecialListNames(PackageInfo package)
        {
            // Data packages offer only the special lists, and every other package type offers all
            // lists, including query and variable lists.
            if (package.Type != PackageInfoTypes.Data)
                return GetAllListNames(package);
            return GetSpecialListNames(package);
        }

        /// <summary>
        /// Returns all name of time elements from a package.
        /// </summary>
        public static IList<string> GetTimeElementNames(PackageInfo package)
        {
            var names = package.Data.GetTimeElements()
                .Select(e => e.Name)
                .OrderBy(e => e)
                .ToList();
            names.Sort();
            return names;
        }

        /// <summary>
        /// Gets all names of re-loadable lists, for a given package.
        /// </summary>
        /// <param name="package">The package.</param>
        public static IList<string> GetReloadableListNames(PackageInfo package)
        {
            // May be null, in which case every custom list is left out as not reloadable.
            var manager = MainWindow.Current.ExtensionManager;
            var names = package.Data.GetListElements()
                .Where(e =>
                {
                    if (!(e is ReloadableListElementInfo))
                        return false;

                    // OPC UA lists can only be re-loaded when they use variables
                    if (e is OpcUaListElementInfo opc)
                        return opc.CommunicationInformation is OpcUaListElementVariablesInfo;

                    // custom lists can only be re-loaded if their definition is not push-only
                    if (e is CustomListElementInfo cust)
                    {
                        if (cust.ExtensionID.IsNullOrWhiteSpace() ||
                            cust.CustomListID.IsNullOrWhiteSpace())
                            return false;

                        // A missing extension or an unknown list ID can throw, and either case
                        // counts as not reloadable.
                        try
                        {
                            var extension = manager?.GetExtension(cust.ExtensionID!);
                            var customListDefinition = extension?.CustomListDefinitions[cust.CustomListID!];
                            // A push-only definition cannot be pulled again, so that list is
                            // excluded.
                            if (customListDefinition == null || customListDefinition.SupportsPushOnly)
                                return false;
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    return true;
                })
                .Union(package.Data.GetQueryListElements())
                .Select(e => e.Name)
                .OrderBy(e => e)
                .ToList();
            names.Sort();
            return names;
        }

        /// <summary>
        /// Gets all names of script functions that might appear in "On Error" drop-downs.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns>A list of script function names.</returns>
        public static IList<string> GetFailureFunctionNames(PackageInfo package)
        {
            var functions = new List<string>();
            foreach (var i in package.FunctionScripts.Where(s => s.IsUserVisible))
            {
                // Accepted signatures are (), (string), (string, number) and (string, number,
                // string), each a prefix of the full error argument list.
                if (i.Parameters.Count == 0)
                    functions.Add(i.Name);
                else if (i.Parameters.Count == 1 && i.Parameters[0].ParameterType == FunctionScriptParameterType.String)
                    functions.Add(i.Name);
                else if (i.Parameters.Count == 2 && i.Parameters[0].ParameterType == FunctionScriptParameterType.String &&
                         i.Parameters[1].ParameterType == FunctionScriptParameterType.Number)
                    functions.Add(i.Name);
                else if (i.Parameters.Count == 3 && i.Parameters[0].ParameterType == FunctionScriptParameterType.String &&
                         i.Parameters[1].ParameterType == FunctionScriptParameterType.Number &&
                         i.Parameters[2].ParameterType == FunctionScriptParameterType.String)
                    functions.Add(i.Name);
            }

            functions.Sort();
            return functions;
        }

        /// <summary>
        /// Gets all names of script functions that might appear in drop-downs of "Trigger" controls.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns>A list of script function names.</returns>
        public static IList<string> GetTriggerFunctionNames(PackageInfo package)
        {
            // Every user-visible function qualifies, whatever its parameters.
            var functions = package.FunctionScripts.Where(s => s.IsUserVisible).Select(s => s.Name).ToList();
            functions.Sort();
            return functions;
        }

        /// <summary>
        /// Gets all names of script functions that might appear in "On Execute" drop-downs.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns>A list of script function names.</returns>
        public static IList<string> GetExecuteFunctionNames(PackageInfo package)
        {
            var functions = new List<string>();
            // Visibility is not checked here; only parameterless functions returning nothing, a
            // boolean or a number are listed.
            foreach (var i in package.FunctionScripts)
                if (i.Parameters.Count == 0)
                    if (i.ReturnType == FunctionScriptParameterType.None ||
                        i.ReturnType == FunctionScriptParameterType.Boolean ||
                        i.ReturnType == FunctionScriptParameterType.Number) functions.Add(i.Name);
            functions.Sort();
            return functions;
        }
    }
}
