/*
 * Re-applies a z-order change to a single control or group and restores its selection afterwards.
 * It also checks, cleans and adds named resources to the open package, and builds an icon factory
 * for data element types.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    partial class MainWindow
    {
        #region ZOrder

        /// <summary>
        /// Selection is cleared right after propagation and restored in a dispatcher callback at
        /// Normal priority, so the re-select runs after work already queued on the dispatcher. The
        /// slider comes back only through ReShowZOrderSliderIfAltHeld.
        /// </summary>
        private async Task ApplyZOrderToComponentAsync(bool isGroup, ControlGroupInfo group, ControlInfo control)
        {
            if (isGroup)
                HandleZOrderComponentPropagation(Array.Empty<ControlInfo>(), new[] { group });
            else
                HandleZOrderComponentPropagation(new[] { control }, Array.Empty<ControlGroupInfo>());

            RemoveZOrderSliderAdorner();
            Designer.DeselectAll();

            await Dispatcher.InvokeAsync(() =>
            {
                if (isGroup)
                    SelectGroupOnly(group);
                else
                    SelectControlOnly(control);
                ReShowZOrderSliderIfAltHeld();
            }, DispatcherPriority.Normal);
        }

        #endregion

        #region Resources

        private bool ValidateNewResourceName(string name)
        {
            var resources = ViewModel.Package.Resources;
            if (!ConvertHelper.ValidateAndCleanDataSourceName(name, out var cleanedName))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return false;
            }

            // Duplicates are checked against the cleaned name and ignore case, so "Logo" clashes
            // with an existing "logo".
            if (resources.Any(r => r.Name.Equals(cleanedName, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_AResourceWithThisNameIsAlreadyExisting"));
                return false;
            }

            return true;
        }

        private async Task AddNamedResourceAsync(string newName, string fileName, TreeViewNodeItem treeViewNode)
        {
            // The returned flag is not checked here. The cleaned name goes to AddResourceAsync,
            // using the overload with the tree node when one is given.
            ConvertHelper.ValidateAndCleanDataSourceName(newName, out var cleanedName);
            if (treeViewNode != null)
                await ViewModel.AddResourceAsync(fileName, cleanedName, treeViewNode);
            else
                await ViewModel.AddResourceAsync(fileName, cleanedName);
        }

        private static Func<Type, Image> CreateDisplayIconFactory(Func<string, Image> createImageFuncFromUri)
        {
            // Types for which GetDisplayIcon returns null fall back to the generic document image
            // path.
            return dataElementType => createImageFuncFromUri(
                TypeExtensions.GetDisplayIcon(dataElementType, null) ?? "/Resources/Images/document_text_16.png");
        }

        #endregion
    }
}
