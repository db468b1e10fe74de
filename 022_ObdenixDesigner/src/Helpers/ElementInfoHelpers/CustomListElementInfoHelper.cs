/*
 * Builds the preview of a custom list: the query text is the fixed label given at construction,
 * the rows come from CustomListDataHelper, and the base class turns them into columns and items.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Threading;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class CustomListElementInfoHelper : ElementInfoHelper<CustomListElementInfo>
    {
        public string CustomListText { get; }

        public CustomListElementInfoHelper(CustomListElementInfo elementInfo, Window window = null, string customListText = "Extension") : base(elementInfo, window)
        {
            CustomListText = customListText;
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            var elementInfoPreviewData = new ElementInfoPreviewData();
            elementInfoPreviewData.QueryText = CustomListText;

            elementInfoPreviewData.DataTable = await CustomListDataHelper.GetDataAsync(ElementInfo);

            LastPreviewData = elementInfoPreviewData;

            UpdatePreviewData();
        }
    }
}
