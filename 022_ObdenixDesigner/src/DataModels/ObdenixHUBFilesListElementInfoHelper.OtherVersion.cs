using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.DataModels
{
    internal class ObdenixHUBFilesListElementInfoHelper : DataSourceHelperWithTokens<ObdenixHUBFilesListElementInfo>
    {
        public ObdenixHUBFilesListElementInfoHelper(ObdenixHUBFilesListElementInfo hubfilesElement) : base(hubfilesElement) { }

        /// <summary>
        /// Errors are shown to the user, and null is returned instead of throwing. Callers must
        /// treat null as "no data".
        /// </summary>
        protected override async Task<DataTable> FetchAsync(CancellationToken token, SectionData sectionData)
        {
            try
            {
                ObdenixHubInfo hubInfo = ObdenixProject.Package.ObdenixHubInfo;

                if (hubInfo.HubUrl.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, string.Format(ResourcesHelper.GetValue("_General_NoHubConnectionSet"), ObdenixHUBHelper.MINIMUMHUBVERSIONFORDATASOURCEPOST));

                    return null;
                }

                if (hubInfo.Version == new ProductVersion(1,0,0,0)) //checking not needed, if HUB version is already higher than minimum from beginning
                {
                    try
                    {
                        string hubversion = await ObdenixHUBHelper.GetHubVersionAsync(hubInfo.HubUrl, hubInfo.UserGroupKey, token);
                       hubInfo.Version = new ProductVersion(hubversion);
                    }
                    catch
                    {
                        // An unreachable hub only shows a message. Execution goes on to the
                        // version check with the old version, which then reports the version error
                        // as well.
                        MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("_General_ObdenixHubIsNotReachable"));
                    }
                }

                if (hubInfo.Version > ObdenixHUBHelper.MINIMUMHUBVERSIONFORDATASOURCEPOST)
                {
                    // The last segment of the hub path after '/' is passed as the folder name; for
                    // "a/b/c" that is "c". The DocumentType is cast by value, so both enums must
                    // keep the same numeric order.
                    return await DataTableHelper.GetFilesFromFolderAndSubFoldersAsObdenixHubFilesTableAsync(ObdenixProject.Package.ObdenixHubInfo, InnerElement.HubPath, InnerElement.HubPath.Split('/').Last(), (ObdenixHubDocumentType)InnerElement.DocumentType, InnerElement.CheckSubfolders, InnerElement.MaxItems, token);
                }
                else
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, string.Format(ResourcesHelper.GetValue("_General_ObdenixHubVersion"), ObdenixHUBHelper.MINIMUMHUBVERSIONFORDATASOURCEPOST));
                }
            }
            catch(Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex.Message);
            }
            return null;
        }
    }
}
