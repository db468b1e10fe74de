/*
 * Loads a SharePoint list into a preview table and also rebuilds the element's Columns from the
 * list's fields. Fields are renamed to valid, unique names and typed by their field type code.
 * Item values are then copied into rows by position, and the table is stored in LastPreviewData
 * before UpdatePreviewData is called.
 */
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Runtime.Helpers.CloudHelper;
using Obdenix.Runtime.SharePoint;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
	internal class SharepointListElementInfoHelper : ElementInfoHelper<SharepointListElementInfo>
	{
		public SharepointListElementInfoHelper(SharepointListElementInfo elementInfo) : base(elementInfo)
		{
		}

		public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
		{
			DataTable dataTable = new DataTable();

			// Fetches the smaller of MaxItems and the preview count setting. For example, MaxItems
			// 50 with a setting of 100 requests 50 items.
			int number = (Convert.ToInt32(this.ElementInfo.MaxItems) < SettingsHelper.ReadPreviewDataCount() ? Convert.ToInt32(this.ElementInfo.MaxItems) : SettingsHelper.ReadPreviewDataCount());
			SharepointListHelper ListHelper = new SharepointListHelper(this.ElementInfo.SharePointSiteUrl, this.ElementInfo.EmailAddress, this.ElementInfo.Password, this.ElementInfo.SharepointInstallationType);
			Dictionary<string, SharePointItem> sharepointData = await ListHelper.GetSharePointList(this.ElementInfo.SharepointListName, number);
			Dictionary<string, SharePointField> columnsFields = await ListHelper.GetSharePointListFields(this.ElementInfo.SharepointListName);
			ListElementColumnInfoCollection columns = new ListElementColumnInfoCollection();

			foreach (KeyValuePair<string, SharePointField> column in columnsFields)
			{
				// Each title is made valid, then made unique against the titles of all other
				// fields. Because Title is overwritten here, later fields compare against names
				// that were already renamed.
				string uniqueName = NameHelper.CreateUniqueName(ConvertHelper.ConvertToValidName(column.Value.Title), columnsFields.Where((KeyValuePair<string, SharePointField> val) => val.Key != column.Key).Select((KeyValuePair<string, SharePointField> n) => n.Value.Title).ToArray<string>());
				column.Value.Title = uniqueName;

				// Type codes 1, 5, 9 and 10 become Number columns, 8 becomes Boolean, and
				// everything else becomes String.
				switch (Convert.ToInt32(column.Value.Type))
				{
					case 1:
					case 5:
					case 9:
					case 10:
						columns.Add(new ListElementColumnInfo
						{
							Name = uniqueName,
							ElementName = uniqueName,
							DataType = DataElementInfoTypes.Number
						});
						dataTable.Columns.Add(column.Value.Title, typeof(double));
						break;

					case 8:
						columns.Add(new ListElementColumnInfo
						{
							Name = uniqueName,
							ElementName = uniqueName,
							DataType = DataElementInfoTypes.Boolean
						});
						dataTable.Columns.Add(column.Value.Title, typeof(bool));
						break;

					default:
						columns.Add(new ListElementColumnInfo
						{
							Name = uniqueName,
							ElementName = uniqueName,
							DataType = DataElementInfoTypes.String
						});
						dataTable.Columns.Add(column.Value.Title, typeof(string));
						break;
				}
			}

			// The element's column definitions are replaced with the set derived from the list's
			// fields.
			this.ElementInfo.Columns = columns;
			foreach (SharePointItem item in sharepointData.Values)
			{
				DataRow dataRow = dataTable.NewRow();

				string[] sharepointRowList = item.AllValues;
				for (int i = 0; i < sharepointRowList.Length; i++)
				{
					// Values are matched to columns by position. An empty value in a Number column
					// is written as "0", because an empty string would not convert to the double
					// column.
					dataRow[this.ElementInfo.Columns[i].Name] = (IsEmptyNumberValue(sharepointRowList, i) ? "0" : sharepointRowList[i]);
				}
				dataTable.Rows.Add(dataRow);
			}

			LastPreviewData = new ElementInfoPreviewData
			{
				DataTable = dataTable
			};
			UpdatePreviewData();
		}

		private bool IsEmptyNumberValue(string[] rowValues, int index)
		{
			return this.ElementInfo.Columns[index].DataType == DataElementInfoTypes.Number && string.IsNullOrEmpty(rowValues[index]);
		}
	}
}
