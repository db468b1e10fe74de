/*
 * Replaces DummyResourceInfo placeholders in a graph of InfoObjects with the package's real
 * resources, shows where a resource is referenced, and deletes a resource after confirmation. The
 * placeholder walk reflects over public, readable, non-indexed properties and recurses into
 * InfoObject values and InfoObject collections, sharing one visited set compared by reference. The
 * reference dialog registers fresh collections in an ObjectContext scope and runs the package's
 * usage check inside that scope. It then hands whatever those collections hold, plus script files
 * gathered separately, to a modal dialog. Both dialog helpers use the main window's view model and
 * take the currently active window as owner.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Helpers
{
	static class PackageResourcesHelper
	{
        /// <summary>
        /// A null model or package leaves everything unchanged. The visited set compares by
        /// reference, so objects with custom equality are still told apart, and cycles or shared
        /// children are processed once.
        /// </summary>
        internal static void ResolveDummyResources(object model, PackageInfo package)
        {
            if (model == null || package == null)
                return;

            ResolveDummyResources(model, package, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        private static void ResolveDummyResources(object model, PackageInfo package, HashSet<object> visited)
        {
            // HashSet.Add returns false for an object already seen, which ends the recursion on
            // cycles.
            if (model == null || !visited.Add(model))
                return;

            // recurse over collections
            if (model is IEnumerable<InfoObject> enumerableModel)
            {
                foreach (var item in enumerableModel)
                    ResolveDummyResources(item, package, visited);
                // Returning here means an InfoObject that is also a collection of InfoObjects only
                // has its items walked, not its own properties.
                return;
            }
            else if (!(model is InfoObject))
            {
                // primitive objects
                return;
            }

            // get all public properties
            foreach (var propInfo in model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // filter properties that can be read but don't have index parameters
                if (!propInfo.CanRead || propInfo.GetIndexParameters().Length > 0)
                    continue;

                // get the property's value
                object propValue;
                // A throwing getter is logged and skipped, so one bad property does not stop the
                // walk.
                try { propValue = propInfo.GetValue(model); }
                catch(Exception ex)
                {
                    LogHelper.Error(ex);
                    continue;
                }

                if (propValue is DummyResourceInfo dummy)
                {
                    // Read-only properties and placeholders with a null or empty ID keep holding
                    // the placeholder.
                    if (propInfo.CanWrite && !string.IsNullOrEmpty(dummy.ID))
                    {
                        var resource = package.Resources.GetById(dummy.ID);
                        // The lookup result is written back exactly as returned, replacing the
                        // placeholder on the owning object.
                        propInfo.SetValue(model, resource);
                    }
                }
                else if (propValue is InfoObject || propValue is IEnumerable<InfoObject>)
                {
                    // recurse over complex types
                    ResolveDummyResources(propValue, package, visited);
                }
            }
        }

        public static void ShowResourceReferencesDialog(ResourceInfo resource)
        {
            // SingleOrDefault yields null when no window is active, which leaves the dialog
            // without an owner.
            var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            var viewModel = MainWindow.Current.ViewModel;

            var screenToControlsMap = new Dictionary<ScreenInfo, List<ControlInfo>>();
            var screenBackgrounds = new List<ScreenInfo>();
            var screensCF = new List<ScreenInfo>();
            var controlsCF = new List<ControlInfo>();
            var usedStyles = new List<StyleInfo>();
            var usedDataElements = new List<DataElementInfo>();

            using (ObjectContext.BeginScope(false))
            {
                ObjectContext.Set(ObjectContextID.ScreenToControlsMap, screenToControlsMap);
                ObjectContext.Set(ObjectContextID.ScreenBackgrounds, screenBackgrounds);
                ObjectContext.Set(ObjectContextID.ScreensCF, screensCF);
                ObjectContext.Set(ObjectContextID.ControlsCF, controlsCF);
                ObjectContext.Set(ObjectContextID.UsedStyles, usedStyles);
                ObjectContext.Set(ObjectContextID.UsedDataElements, usedDataElements);

                // The return value is discarded; only what is put into the registered collections
                // during this call reaches the dialog.
                viewModel.Package.IsResourceElementUsed(resource);
            }

            var scriptFiles = new List<ScriptInfo>();

            viewModel.Package.GetResourceUsedInScriptFileNames(resource, out var ListOfScriptsAndExpressionsThatContainFileName);
            if (ListOfScriptsAndExpressionsThatContainFileName != null && ListOfScriptsAndExpressionsThatContainFileName.Count > 0)
            {
                foreach (var item in ListOfScriptsAndExpressionsThatContainFileName)
                {
                    // Only entries with a non-null third item are kept, and duplicates are not
                    // removed, so a script named by several entries is listed several times.
                    if (item.Item3 != null)
                        scriptFiles.Add(item.Item3);
                }
            }

            var dialog = new ShowResourceReferencesDialog(resource, screenToControlsMap, screenBackgrounds, scriptFiles, usedStyles, usedDataElements, screensCF, controlsCF)
            {
                Owner = window
            };

            dialog.ShowDialog();
        }

        public static void RemoveResource(ResourceInfo resource)
        {
            var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            var viewModel = MainWindow.Current.ViewModel;

           // The localized prompt is formatted with the resource name; declining returns before
           // anything is changed.
           if (!MessageBoxHelper.Confirm(window, string.Format(ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheResource_0_"), resource.Name)))
                return;

            if (viewModel.DeleteResource(resource))
            {
                // Unreferenced connections are cleaned only after a successful delete; a failed
                // delete shows an error instead.
                viewModel.Package.CleanUnreferencedConnections();
            }
            else
            {
                MessageBoxHelper.ShowError(window, ResourcesHelper.GetValue("MainWindow_UnableToDeleteResourceFileFromVisualization_"));
            }
        }

		public static void RemoveAllResources(IEnumerable<ResourceInfo> resourcesInfo)
		{
		}
	}
}
