/*
 * Serves the shared variable list screens: CSV export of a hub flow output list, saving a user
 * group's list permissions together with string column length changes, shrinking one column to fit
 * its data, and storing each user's own column width, order, sorting, visibility, rows per page
 * and filter. Length changes go through UpdateColumnLengthsAsync. SQL truncation errors 2628/8152
 * and ColumnGrowthBlockedByIndexException become message results instead of exceptions, and a
 * length change that succeeds sends a SignalR structure-changed notification. Most settings
 * methods look up the user's row for a column, build one with NewColumnUserSettingsAsync if it is
 * missing, drop rows that IsDefault reports as default, and commit everything with one
 * SaveChangesAsync at the end.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Web.Common.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Serilog;

namespace Obdenix.HUB.BLL.Services;

public partial class SharedVariableListService : ISharedVariableListService
{
    /// <summary>
    /// Each failed check returns a message-only result with no bytes. On success the CSV comes back
    /// as UTF-8 bytes: a header row of the kept column names, then one line per data row with the
    /// cells in the same column order.
    /// </summary>
    public async Task<ResponseResult<byte[]>> ExportHubFlowOutputListAsync(int hubFlowOutputListId, int userGroupId)
    {
        // Check if user belongs to user group
        var userIsInGroup = await _obdenixDatabase.UserGroupUserRepository
            .IsUserInGroup(userGroupId, _session.UserID);

        if (!userIsInGroup)
        {
            return new ResponseResult<byte[]>(ResourcesHelper.GetValue("_General_UserDoesNotHaveAccessToThisResource"));
        }

        var userGroup = await _obdenixDatabase.UserGroupRepository
            .GetUserGroupAsync(userGroupId);

        // A missing group and a group with a null Key both stop here, because the Key is passed on
        // to the data table query.
        if (userGroup?.Key == null)
        {
            return new ResponseResult<byte[]>(ResourcesHelper.GetValue("_General_UserGroupNotFound"));
        }
        
        var dataTable = await _obdenixDatabase.HubFlowOutputListRepository.GetDataTableAsync(null, hubFlowOutputListId, true, null, userGroup.Key, null, null);

        // Columns to export (exclude id and PB_ID columns)
        var columnNames = new List<string>();
        var csvBuilder = new StringBuilder();

        // Culture so CSV decimal/number formatting is stable regardless of the server's regional settings (e.g. de-DE would otherwise produce "3,14")
        var invariantCulture = new CultureInfo("en-US");

        // Use the user's locale list separator (e.g. ";" for de-DE, "," for en-US).
        var csvSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        // columnNames keeps the raw names used to read cells, and includedColumns keeps the
        // escaped names used for the header. Both are filled in the same loop, so header and cells
        // stay in the same order.
        var includedColumns = new List<string>();

        // Build header from DataTable columns. Exclude the "id" column and all "PB_ID_%" columns
        foreach (DataColumn dtColumn in dataTable.Columns)
        {
            var columnName = dtColumn.ToString();
            // The match ignores case. For example, "ID" and "pb_id_7" are skipped, while "Amount"
            // and "PB_IDX" are kept because "PB_IDX" lacks the underscore after "PB_ID".
            if (columnName.Equals("id", StringComparison.OrdinalIgnoreCase)
                || columnName.StartsWith("PB_ID_", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            columnNames.Add(columnName);
            includedColumns.Add(EscapeCsvValue(columnName));
        }

        // The header is written even when the table has no rows, so an empty list exports just
        // this one line.
        csvBuilder.AppendLine(string.Join(csvSeparator, includedColumns));

        // The reader walks the in-memory DataTable and fetches each cell by name in columnNames
        // order, so every cell lines up under its header.
        var reader = dataTable.CreateDataReader();
        while (reader.Read())
        {
            var rowValues = new List<string>();
            foreach (var colName in columnNames)
            {
                var columnType = reader.GetFieldType(colName);
                var value = reader[colName];

                string strValue;
                if (value is long lngValue)
                {
                    // Format integer types with a fixed culture
                    strValue = lngValue.ToString(invariantCulture);
                }
                else if (value is double dblValue)
                {
                    // Format floating point numbers with a fixed culture (e.g. '.' as decimal separator)
                    strValue = dblValue.ToString(invariantCulture);
                }
                else if (value is bool blnValue)
                {
                    // Lowercase boolean literals
                    strValue = blnValue ? "true" : "false";
                }
                else
                {
                    // Database nulls arrive as DBNull, whose ToString is empty, so they become
                    // empty cells. Types not handled above, such as int, decimal or DateTime, are
                    // formatted by ToString with the thread's current culture.
                    strValue = value?.ToString() ?? "";
                }

                rowValues.Add(EscapeCsvValue(strValue));
            }
            // AppendLine ends every row with Environment.NewLine, which the trimming below removes
            // from the last row only.
            csvBuilder.AppendLine(string.Join(csvSeparator, rowValues));
        }

        // UTF-8 with BOM prefix so Windows/Excel decodes non-ASCII characters correctly
        // (BOM bytes 0xEF 0xBB 0xBF at the start of the file).
        var bom = new byte[] { 0xEF, 0xBB, 0xBF };
        // The trim stops the file from ending with a blank line. For example, "a;b\r\n" becomes
        // "a;b\r" after the first TrimEnd and "a;b" after the second.
        var csvString = csvBuilder.ToString().TrimEnd('\n').TrimEnd('\r');
        // Encoding.UTF8.GetBytes writes no preamble of its own, so the bytes hold exactly one BOM,
        // at the front.
        var responseData = bom.Concat(Encoding.UTF8.GetBytes(csvString)).ToArray();
        return new ResponseResult<byte[]>(null, null, responseData);
    }

	/// <summary>
	/// The parameter named response carries the request. Column length changes are applied first,
	/// and both catch blocks return before any permission change is staged or saved. After that,
	/// the permission row and its column permissions are created or updated and committed in one
	/// SaveChangesAsync.
	/// </summary>
	public async Task<ResponseResult> SaveVariableListPermissionsAsync(
		SharedVariableListPermissionsRequest response)
	{
		var permissions =
			await _obdenixDatabase.SharedVariableListRepository.GetVariableListPermissionsAsync(response.SharedVariableListID,
				response.UserGroupId);

		SharedVariableList? list = null;

		// The list is taken from the loaded permission graph when it is there, and otherwise
		// fetched by id. This happens, for example, when no permission row exists yet for this
		// group.
		if (permissions?.UserGroupSharedVariableList?.SharedVariableList == null)
		{
			list = await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListAsync(response.SharedVariableListID);
		}
		else
		{
			list = permissions.UserGroupSharedVariableList.SharedVariableList;
		}

		// Apply any requested column length changes (only honored for string columns).
		bool columnLengthsChanged = false;
		try
		{
			// When the list cannot be found, length changes are skipped, but the permission flags
			// below are still saved.
			if (list != null)
			{
				columnLengthsChanged = await ApplyColumnLengthChangesAsync(response, list);
			}
		}
		catch (Microsoft.Data.SqlClient.SqlException sqlEx) when (sqlEx.Number == 2628 || sqlEx.Number == 8152)
		{
			// SQL error 2628 / 8152 "String or binary data would be truncated": existing data is wider
			// than the requested length. Return a friendly validation message instead.
			Log.Warning(sqlEx, "Variable list column shrink truncation on list {ListId} (permissions dialog)",
				response.SharedVariableListID);
			// The message names the columns whose stored data is too long when that can be worked
			// out, and falls back to a general text otherwise.
			return new ResponseResult(await BuildPermissionsColumnTruncationMessageAsync(response));
		}
		catch (Obdenix.HUB.Data.Common.Helpers.ColumnGrowthBlockedByIndexException ex)
		{
			// An index on the column blocks the length change. Surfaced as a friendly
			// validation message rather than a 500.
			return new ResponseResult(ex.Message);
		}

		// Clients are notified only when at least one string column's length actually differed
		// from the schema.
		if (columnLengthsChanged)
		{
			await _signalrNotificationService.SendListStructureChangedNotificationAsync(response.SharedVariableListID);
		}

		// This is captured before permissions is reassigned. It decides between Add here and the
		// Update call after the column loop, so a new row is never also passed to Update.
		var newPermissions = permissions == null;

		if (newPermissions)
		{
			var userGroupSharedVariableList =
				await _obdenixDatabase.SharedVariableListRepository.GetUserGroupSharedVariableListAsync(
					response.SharedVariableListID, response.UserGroupId);

			// The new row is linked to the group's existing group-to-list entry fetched just
			// above, and all four flags come from the request.
			permissions = new SharedVariableListPermissions
			{
				CanDeleteRows = response.CanDeleteRows,
				CanAddRows = response.CanAddRows,
				CanClear = response.CanClear,
				CanModifyStructure = response.CanModifyStructure,
				UserGroupSharedVariableList = userGroupSharedVariableList
			};

			_obdenixDatabase.SharedVariableListPermissionRepository.Add(permissions);
		}
		else
		{
			// The null-forgiving operator holds because newPermissions is false only when
			// permissions was not null.
			permissions!.CanAddRows = response.CanAddRows;
			permissions.CanDeleteRows = response.CanDeleteRows;
			permissions.CanModifyStructure = response.CanModifyStructure;
			permissions.CanClear = response.CanClear;
		}

		// Entries are matched by exact, case-sensitive column name. New entries are added to
		// permissions.ColumnPermissions, so a name repeated in the request finds the entry added
		// earlier and updates its IsReadOnly.
		foreach (var columnVm in response.ColumnPermissions)
		{
			var existingColumnPermission = permissions.ColumnPermissions.FirstOrDefault(x => x.ColumnName == columnVm.Name);

			if (existingColumnPermission == null)
			{
				SharedVariableListColumnPermissions columnPermissions = new SharedVariableListColumnPermissions
				{
					ColumnName = columnVm.Name,
					IsReadOnly = columnVm.IsReadOnly
				};
				permissions.ColumnPermissions.Add(columnPermissions);

				_obdenixDatabase.SharedVariableListColumnPermissionRepository.Add(columnPermissions);
			}
			else
			{
				existingColumnPermission.IsReadOnly = columnVm.IsReadOnly;
				_obdenixDatabase.SharedVariableListColumnPermissionRepository.Update(existingColumnPermission);
			}
		}

		// New permission rows were already passed to Add, so only an existing row is marked for
		// update here.
		if (!newPermissions)
		{
			_obdenixDatabase.SharedVariableListPermissionRepository.Update(permissions);
		}

		await _obdenixDatabase.SaveChangesAsync();

		// A ResponseResult<bool> carrying true is returned through the non-generic ResponseResult
		// return type.
		return new ResponseResult<bool>(null, null, true);
	}

	/// <summary>
	/// Only String columns can be resized. The longest stored value is raised to a capacity tier,
	/// and the column shrinks to that tier only when it ranks below the current declared length.
	/// The length that results is returned, changed or not.
	/// </summary>
	public async Task<ResponseResult<int>> OptimizeColumnLengthAsync(int sharedVariableListID, string columnName)
	{
		try
		{
			var list = await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListAsync(sharedVariableListID);
			if (list == null)
			{
				return new ResponseResult<int>(ResourcesHelper.GetValue("_General_TheVariableListCouldNotBeFound"));
			}

			var column = (await _obdenixDatabase.SharedVariableListRepository.GetVariableListSchemaDataAsync(sharedVariableListID))
				.FirstOrDefault(x => x.Name == columnName);
			if (column == null || column.Type != SharedVariableListColumnTypeEnum.String)
			{
				return new ResponseResult<int>("Only String columns have a length that can be sized down.");
			}

			// A null MaxLength is read as -1, the same marker ApplyColumnLengthChangesAsync uses
			// for an unlimited column.
			var currentLength = column.MaxLength ?? -1;

			var maxLengths = await _obdenixDatabase.SharedVariableListRepository.GetColumnMaxCharLengthsAsync(sharedVariableListID);
			// A column with no entry in the measured lengths counts as holding 0 characters, so
			// its tier is computed from 0.
			var maxLength = maxLengths.TryGetValue(columnName, out var len) ? len : 0;

			// Tier the demanded length up so the column keeps headroom instead of shrinking to
			// the exact size of the stored data.
			var targetLength = DataTableHelper.CapacityTierFor(maxLength);

			// Only ever size down; when the tier is not smaller than the current length, nothing changes.
			if (DataTableHelper.DeclaredLengthRank(targetLength) >= DataTableHelper.DeclaredLengthRank(currentLength))
			{
				// Nothing was altered here, so no notification is sent and the current length
				// comes back as a success.
				return new ResponseResult<int>(null, null, currentLength);
			}

			// One list-name-keyed call carries a dictionary with just this column and its new tier
			// length.
			await _obdenixDatabase.SharedVariableListRepository.UpdateColumnLengthsAsync(
				sharedVariableListID,
				list.Name,
				new Dictionary<string, int?> { { columnName, targetLength } });

			await _signalrNotificationService.SendListStructureChangedNotificationAsync(sharedVariableListID);

			return new ResponseResult<int>(null, null, targetLength);
		}
		catch (SqlException sqlEx) when (sqlEx.Number == 2628 || sqlEx.Number == 8152)
		{
			// Size-down: existing data is wider than the demanded length. Friendly message instead
			// of a 500.
			Log.Warning(sqlEx, "Size-down truncation on list {ListId} column {Column}", sharedVariableListID, columnName);
			// This covers data that grew past the target between the length measurement above and
			// the ALTER.
			return new ResponseResult<int>(
				"The column could not be sized down because it now holds larger data. Please reopen the dialog and try again.");
		}
		catch (Obdenix.HUB.Data.Common.Helpers.ColumnGrowthBlockedByIndexException ex)
		{
			// An index on the column blocks the length change. Surfaced as a friendly
			// validation message rather than a 500.
			return new ResponseResult<int>(ex.Message);
		}
		catch (Exception ex)
		{
			// Any other failure is logged and its message returned as the error text, so callers
			// always get a result and never an exception from this method.
			Log.Error(ex, ex.Message);
			return new ResponseResult<int>(ex.Message);
		}
	}

	/// <summary>
	/// Applies any requested column length changes (only honored for string columns)
	/// and returns whether any column length actually changed.
	/// </summary>
	private async Task<bool> ApplyColumnLengthChangesAsync(SharedVariableListPermissionsRequest response, SharedVariableList list)
	{
		// The schema is read once and each requested column is looked up in it by name. Requested
		// names that are missing from the schema, or are not String columns, are ignored.
		var currentSchema = (await _obdenixDatabase.SharedVariableListRepository.GetVariableListSchemaDataAsync(response.SharedVariableListID)).ToList();
		var columnLengths = new Dictionary<string, int?>();

		foreach (var columnVm in response.ColumnPermissions)
		{
			var schemaColumn = currentSchema.FirstOrDefault(x => x.Name == columnVm.Name);
			if (schemaColumn == null || schemaColumn.Type != SharedVariableListColumnTypeEnum.String)
			{
				// Non-string columns keep their length.
				continue;
			}

			var currentLength = schemaColumn.MaxLength ?? -1;
			// Normalizing null to -1 on both sides makes null and -1 compare equal. For example,
			// schema null with request -1 is skipped, and schema 50 with request 100 is collected.
			var requestedLength = columnVm.MaxLength ?? -1;
			if (requestedLength == currentLength)
			{
				continue;
			}

			columnLengths[columnVm.Name] = requestedLength;
		}

		// Returning false without touching the database also stops
		// SaveVariableListPermissionsAsync from sending a structure notification.
		if (columnLengths.Count == 0)
		{
			return false;
		}

		// All changed columns go in one call. The true result makes the caller send the
		// structure-changed notification.
		await _obdenixDatabase.SharedVariableListRepository.UpdateColumnLengthsAsync(response.SharedVariableListID, list.Name, columnLengths);
		return true;
	}

	/// <summary>
	/// Builds a user-friendly message for SQL "data would be truncated" errors: names the string
	/// columns whose requested length is too small for the data already stored there.
	/// </summary>
	private async Task<string> BuildPermissionsColumnTruncationMessageAsync(SharedVariableListPermissionsRequest response)
	{
		try
		{
			var maxLengths = await _obdenixDatabase.SharedVariableListRepository.GetColumnMaxCharLengthsAsync(response.SharedVariableListID);
			var offenders = new List<string>();

			foreach (var columnVm in response.ColumnPermissions)
			{
				// A null, zero or negative request is skipped. For example, a request of 50 on a
				// column storing 80 characters adds "'Name' (contains up to 80 characters,
				// selected 50)".
				if (columnVm.MaxLength is not { } requestedLength || requestedLength <= 0)
				{
					continue; // Unlimited (null/negative) cannot truncate
				}

				// A column missing from the measured lengths is never reported, even when its
				// requested length is small.
				if (maxLengths.TryGetValue(columnVm.Name, out var dataLength) && dataLength > requestedLength)
				{
					offenders.Add($"'{columnVm.Name}' (contains up to {dataLength} characters, selected {requestedLength})");
				}
			}

			if (offenders.Count > 0)
			{
				return "The selected length is too small for existing data in: " + string.Join("; ", offenders) + ". Choose a larger length or Unlimited.";
			}
		}
		catch (Exception diagEx)
		{
			// A failure while diagnosing is only logged. The user still gets the general message
			// below in place of the original truncation error.
			Log.Warning(diagEx, "Failed to diagnose column truncation for list {ListId} (permissions dialog)", response.SharedVariableListID);
		}

		// This is reached when no column could be named, or when the diagnosis itself failed.
		return "The selected length is too small for the data already stored in one or more columns. Choose a larger length or Unlimited.";
	}

	/// <summary>
	/// A missing settings row is created with DisplayIndex and SortOrder of -1 and the given width,
	/// and an unknown list throws a NotFound MessageException. This method runs no IsDefault check,
	/// so a width row is kept once written.
	/// </summary>
	public async Task UpdateColumnWidthAsync(ResizeColumnRequest viewModel)
	{
		var listSettings = await _obdenixDatabase
			.SharedVariableListRepository
			.GetVariableListColumnUserSettingsAsync(
				viewModel.SharedVariableListId,
				viewModel.Column,
				_session.UserID);

		if (listSettings == null)
		{
			var sharedVariableList = await _obdenixDatabase.SharedVariableListRepository
				.GetSharedVariableListAsync(viewModel.SharedVariableListId);

			if (sharedVariableList == null)
			{
				throw
					new MessageException("The expected list could not be found in the database",
						HttpStatusCode.NotFound);
			}

			listSettings =
				new SharedVariableListColumnUserSettings
				{
					ColumnName = viewModel.Column,
					DisplayIndex = -1,
					SortOrder = -1,
					Visible = true,
					User = await _obdenixDatabase.Users.GetUserAsync(_session.UserID),
					Width = viewModel.Width,
					SharedVariableList = sharedVariableList
				};

			await _obdenixDatabase.SharedVariableListRepository.AddVariableListColumnSettingsAsync(listSettings);
		}
		else
		{
			listSettings.Width = viewModel.Width;
			_obdenixDatabase.SharedVariableListColumnUserSettingRepository.Update(listSettings);
		}

		await _obdenixDatabase.SaveChangesAsync();
	}

	/// <summary>
	/// The submitted order counts as default only when it covers the same number of columns and
	/// every name sits at its stored position minus one. For example, stored {A:1, B:2} with
	/// request A→0, B→1 is default, while A→1, B→0 is not.
	/// </summary>
	public async Task UpdateColumnIndicesAsync(ReorderColumnsRequest viewModel)
	{
		var columnsDictionary = await _obdenixDatabase
			.SharedVariableListColumnUserSettingRepository
			.GetSharedVariableListColumnNamesAsync(viewModel.SharedVariableListId);

		var defaultSorting = true;

		//Check whether the new indices are the default indices 
		if (columnsDictionary.Count == viewModel.Indices.Count)
		{
			foreach (var column in viewModel.Indices)
			{
				// A column name the list does not know gets -1, which forces a non-default order.
				var value = columnsDictionary.ContainsKey(column.ColumnName) ? columnsDictionary[column.ColumnName] : -1;

				if (value == -1 || (value - 1) != column.Index)
				{
					defaultSorting = false;
					break;
				}
			}
		}
		else
		{
			defaultSorting = false;
		}

		foreach (var columnParams in viewModel.Indices)
		{
			var columnUserSettings = await _obdenixDatabase.SharedVariableListRepository
				.GetVariableListColumnUserSettingsAsync(
					viewModel.SharedVariableListId,
					columnParams.ColumnName,
					_session.UserID);

			//If the column has no settings do nothing if it's only empty settings
			if (columnUserSettings == null)
			{
				// For a default order, columns without a settings row need nothing stored, so no
				// row is created for them.
				if (!defaultSorting)
				{
					columnUserSettings = await NewColumnUserSettingsAsync(
							viewModel.SharedVariableListId,
							columnParams.ColumnName);
					columnUserSettings.DisplayIndex = columnParams.Index;

					await _obdenixDatabase
						.SharedVariableListRepository
						.AddVariableListColumnSettingsAsync(columnUserSettings);
				}
				continue;
			}

			if (defaultSorting)
			{
				//remove the indices when the new values are default
				columnUserSettings.DisplayIndex = null;
				if (columnUserSettings.IsDefault())
				{
					_obdenixDatabase.SharedVariableListColumnUserSettingRepository
						.Remove(columnUserSettings);
				}
				else
				{
					_obdenixDatabase.SharedVariableListColumnUserSettingRepository
						.Update(columnUserSettings);
				}
			}
			else
			{
				columnUserSettings.DisplayIndex = columnParams.Index;
				_obdenixDatabase.SharedVariableListColumnUserSettingRepository
					.Update(columnUserSettings);
			}
		}

		await _obdenixDatabase.SaveChangesAsync();
	}

	/// <summary>
	/// A column with no settings row and a negative SortOrder is skipped. New rows are always
	/// added, while existing rows are removed once IsDefault reports them as default after the new
	/// sort values are applied.
	/// </summary>
	public async Task UpdateSortingAsync(SortRequest viewModel)
	{
		foreach (var columnParams in viewModel.ColumnParams)
		{
			var columnUserSettings = await _obdenixDatabase.SharedVariableListRepository
				.GetVariableListColumnUserSettingsAsync(
					viewModel.SharedVariableListId,
					columnParams.SortColumn,
					_session.UserID);
			var isNewSettings = columnUserSettings == null;

			if (isNewSettings)
			{
				if (columnParams.SortOrder < 0)
				{
					continue;
				}

				columnUserSettings = await NewColumnUserSettingsAsync(
						viewModel.SharedVariableListId,
						columnParams.SortColumn);
			}

			// At this point columnUserSettings is either the existing row or the freshly built
			// one, never null.
			columnUserSettings.SortOrder = columnParams.SortOrder;
			columnUserSettings.SortDirection = columnParams.SortAscending;

			if (isNewSettings)
			{
				await _obdenixDatabase
					.SharedVariableListRepository
					.AddVariableListColumnSettingsAsync(columnUserSettings);
			}
			else if (columnUserSettings.IsDefault())
			{
				_obdenixDatabase.SharedVariableListColumnUserSettingRepository
					.Remove(columnUserSettings);
			}
			else
			{
				_obdenixDatabase.SharedVariableListColumnUserSettingRepository
					.Update(columnUserSettings);
			}
		}

		await _obdenixDatabase.SaveChangesAsync();
	}

	public async Task UpdateRowsPerPageAsync(RowsPerPageRequest viewModel)
	{
		// The returned list-level row, existing or new, is then always passed to Update before
		// saving.
		var listUserSetting = await _obdenixDatabase.SharedVariableListRepository
			.GetOrCreateVariableListUserSettingsAsync(viewModel.SharedVariableListId, _session.UserID);

		listUserSetting.RowsPerPage = viewModel.RowsPerPage;

		_obdenixDatabase.SharedVariableListUserSettingRepository.Update(listUserSetting);

		await _obdenixDatabase.SaveChangesAsync();
	}

	public async Task UpdateFilterAsync(FilterRequest viewModel)
	{
		var listUserSetting = await _obdenixDatabase.SharedVariableListRepository
			.GetOrCreateVariableListUserSettingsAsync(viewModel.SharedVariableListId, _session.UserID);

		// JObject.Parse throws on text that is not a JSON object. An object with no properties,
		// such as "{}", clears the stored filter, while "{\"a\":1}" is stored verbatim.
		if (!JObject.Parse(viewModel.FilterJson).HasValues)
		{
			listUserSetting.FilterJson = null;
		}
		else
		{
			listUserSetting.FilterJson = viewModel.FilterJson;
		}


		_obdenixDatabase.SharedVariableListUserSettingRepository.Update(listUserSetting);

		await _obdenixDatabase.SaveChangesAsync();
	}

	public async Task UpdateColumnVisibilityAsync(SharedVariableListMetaDataRequest viewModel)
	{
		foreach (SharedVariableListColumnMetaDataResponse columnParams in viewModel.Columns)
		{
			var columnUserSettings =
				await _obdenixDatabase.SharedVariableListRepository.GetVariableListColumnUserSettingsAsync(
					viewModel.SharedVariableListId,
					columnParams.Name,
					_session.UserID);

			// A new row starts visible, so showing a column that has no row stores nothing, while
			// hiding it creates and adds a row.
			if (columnUserSettings == null)
			{
				columnUserSettings = await NewColumnUserSettingsAsync(
						viewModel.SharedVariableListId,
						columnParams.Name);
				columnUserSettings.Visible = columnParams.IsVisible;
				if (!columnUserSettings.IsDefault())
				{
					columnUserSettings.Visible = columnParams.IsVisible;
					await _obdenixDatabase
						.SharedVariableListRepository
						.AddVariableListColumnSettingsAsync(columnUserSettings);
				}

				continue;
			}

			columnUserSettings.Visible = columnParams.IsVisible;
			// An existing row that returns to default through this change is deleted instead of
			// kept.
			if (columnUserSettings.IsDefault())
			{
				_obdenixDatabase.SharedVariableListColumnUserSettingRepository
					.Remove(columnUserSettings);
			}
			else
			{
				_obdenixDatabase.SharedVariableListColumnUserSettingRepository
					.Update(columnUserSettings);
			}
		}

		await _obdenixDatabase.SaveChangesAsync();
	}

	/// <summary>
	/// The built entity is not yet tracked, so each caller decides whether to add it. It is
	/// visible, unsorted (SortOrder -1), has width -1 and leaves DisplayIndex unset, and it costs
	/// one user lookup and one list lookup.
	/// </summary>
	private async Task<SharedVariableListColumnUserSettings> NewColumnUserSettingsAsync(int sharedVariableListId, string columnName)
	{
		var listSettings = new SharedVariableListColumnUserSettings
		{
			ColumnName = columnName,
			Width = -1,
			Visible = true,
			User = await _obdenixDatabase.Users.GetUserAsync(_session.UserID),
			SortOrder = -1,
			SharedVariableList = await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListAsync(sharedVariableListId)
		};
		//New settings start visible, unsorted and with default width.

		return listSettings;
	}

	/// <summary>
	/// Column-level settings are removed before the list-level row, each for the current session
	/// user only.
	/// </summary>
	public async Task RemoveAllListUserSettingsAsync(int sharedVariableListId)
	{
		await _obdenixDatabase
			.SharedVariableListColumnUserSettingRepository
			.RemoveColumnSettings(sharedVariableListId, _session.UserID)
			.ConfigureAwait(false);

		await _obdenixDatabase.SharedVariableListUserSettingRepository
			.RemoveListUserSetting(sharedVariableListId, _session.UserID)
			.ConfigureAwait(false);
	}

	public async Task<ResponseResult<Dictionary<string, int>>> GetColumnMaxCharLengthsAsync(int sharedVariableListID, int userGroupId)
	{
		// The permission lookup is awaited before the data read, and its returned value is not
		// inspected here.
		await GetVariableListPermissionsAsync(sharedVariableListID, userGroupId);

		var maxLengths = await _obdenixDatabase.SharedVariableListRepository.GetColumnMaxCharLengthsAsync(sharedVariableListID);
		return new ResponseResult<Dictionary<string, int>>(null, null, maxLengths);
	}

	public async Task<ResponseResult<Dictionary<string, List<string>>>> GetIndexedColumnsAsync(int sharedVariableListID, int userGroupId)
	{
		await GetVariableListPermissionsAsync(sharedVariableListID, userGroupId);

		// The returned dictionary is passed to the caller unchanged, keyed as the repository
		// builds it.
		var indexedColumns = await _obdenixDatabase.SharedVariableListRepository.GetIndexedColumnsAsync(sharedVariableListID);
		return new ResponseResult<Dictionary<string, List<string>>>(null, null, indexedColumns);
	}
}
