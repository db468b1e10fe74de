/*
 * Changes single rows and cells of shared variable lists and lists them for external callers. A
 * cell edit checks that the session user owns the list and takes the column type from the stored
 * table structure. It then writes the cell, updates MQTT variables bound to that cell, and
 * publishes the change. Add, update and delete each build a one-instruction set, validate it and
 * save it for a user group. In the Box project the change goes out over MQTT; elsewhere a
 * ListChangesNotification goes through the mediator. Exceptions are logged and turned into an
 * error ResponseResult.
 */
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI;
using Obdenix.HUB.BLL.Notifications;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Flows.Common.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System.Data;
using System.Text.Json;

namespace Obdenix.HUB.BLL.Services
{
		public partial class SharedVariableListService : ISharedVariableListService
		{
				public async Task<ResponseResult> UpdateSharedVariableListCellAsync(SharedVariableListCellUpdateRequest updateParams, string mqttServer, int port)
				{
						try
						{
								// JsonValue holds the new cell value, not a whole row; malformed
								// JSON throws here and comes back as the exception message.
								dynamic rowItem = JToken.Parse(updateParams.JsonValue);
								// The lookup is scoped to the session user, so null covers both a
								// missing list and another user's list; a null
								// SharedVariableListID makes .Value throw, which the catch
								// reports.
								var vList = await _obdenixDatabase.SharedVariableListRepository.GetUserSharedVariableListAsync(updateParams.SharedVariableListID.Value, _session.UserID);
								if (vList != null)
								{
										// The column type comes from the stored structure, not
										// from the request, so the client cannot choose how the
										// value is typed.
										var dt = await _obdenixDatabase.SharedVariableListRepository.GetDataTableStructureAsync(vList.Name, _session.UserID, true);
										Dictionary<string, SharedVariableListDataColumnResponse> dColumns = new Dictionary<string, SharedVariableListDataColumnResponse>();
										foreach (DataColumn column in dt.Columns)
										{
												dColumns.Add(column.ColumnName, new SharedVariableListDataColumnResponse(column));
										}
										dynamic ColumnName = updateParams.Column,
										        Value = rowItem;
										// A column name missing from the structure throws
										// KeyNotFoundException, returned to the caller as the
										// exception message.
										SharedVariableListColumnTypeEnum Type = dColumns[Convert.ToString(ColumnName)].Type;
										var varValue = new SharedVariableListDataRowItemModel() { ColumnName = Convert.ToString(ColumnName), Value = Value, Type = Type };
										await _obdenixDatabase.SharedVariableListRepository.UpdateTableCellDataAsync(vList.Name, updateParams.RowId, varValue, _session.UserID);
										// The database write happens first, so if MQTT updating or
										// publishing throws, the cell stays changed while the
										// caller still gets an error.
										await UpdateMqttVariablesBoundToCellAsync(vList.SharedVariableListId, updateParams.RowId, varValue, mqttServer, port);
										// The payload holds one row keyed by RowId with two items,
										// the changed cell and the reserved row-id field, so
										// subscribers can tell which row the cell belongs to.
										await this.PublishMqttListDataAsync(rows: new Dictionary<long, List<SharedVariableListDataRowItemModel>>() { [updateParams.RowId] = new List<SharedVariableListDataRowItemModel>(2){ varValue, new SharedVariableListDataRowItemModel() { ColumnName = MqttReservedFields.RowId, Value = updateParams.RowId } }  }, listName: vList.Name);
										return new ResponseResult<bool>(error: null, errors: null, data: true);
								}
								else
								{
										return new ResponseResult(error: ResourcesHelper.GetValue("_General_TheSharedVariableListWasNotFound"));
								}
						}
						catch (Exception ex)
						{
								Log.Error(ex, ex.Message);
								return new ResponseResult(error: ex.Message);
						}
				}
				
				public async Task<ResponseResult<VariableListDataResponse>> AddVariableListItem(int userGroupId, string dataSourceName, Dictionary<string, object> data)
				{
						try
						{
								// The key check ignores case, so "Id", "ID" and "id" are all
								// rejected with 400.
								if (data.Any(col => col.Key.ToLowerInvariant() == "id"))
								{
										return new ResponseResult<VariableListDataResponse>("The 'ID' column cannot accept a value.", statusCode: 400);
								}
								
								// The list must belong to the given user group; otherwise nothing
								// is written.
								var isUserGroupSharedVariableList = await _obdenixDatabase.SharedVariableListRepository.CheckUserGroupSharedVariableListAsync(dataSourceName, userGroupId);
								if (!isUserGroupSharedVariableList)
								{
										return new ResponseResult<VariableListDataResponse>("Variable list not found.");
								}

								var instructionSet = new ObdenixHUBDataInstructionSet();
								var instructions = new ObdenixHUBDataListInstruction(dataSourceName)
								{
										OpCode = ObdenixHUBDataListInstructionType.Insert,
										Data = data.ToDictionary(kvp => kvp.Key, kvp => ((JsonElement)kvp.Value).ConvertToParameterValue())
								};
								instructionSet.ListInstructions.Add(instructions);
								// Validate runs before the save, and any exception it raises ends
								// in the generic failure message with nothing saved.
								instructionSet.Validate();
								var saveResult = await _obdenixDatabase.SharedVariableListRepository.SaveUserSharedVariableListDataAsync(instructionSet, userGroupId: userGroupId);
								// Box publishes the instruction set with the inserted ids over
								// MQTT; other projects hand the same set and ids to the mediator.
								if (ApplicationContext.CurrentProject == ProjectType.Box)
								{
										await this.PublishMqttListDataAsync(instructionSet: new(instructionSet, saveResult.insertedRecordIds));
								}
								else
								{
										await _mediator.Publish(new ListChangesNotification
										{
												InstructionSet = instructionSet,
												InsertedRecordIds = saveResult.insertedRecordIds
										});
								}
								
								// The new row is read back through the group's key. With a first
								// inserted id of 42 the script becomes "select * from <list> where
								// Id =42". If this read fails, the row is already saved but the
								// caller gets the failure message.
								var userGroup = await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupId);
								var response = new VariableListDataResponse(await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListDataAsync(userGroup.Key, dataSourceName, true, 1, new()
								{
										SqlScript = $"select * from {dataSourceName} where Id ={saveResult.insertedRecordIds[0].id} "
								}));
								return new ResponseResult<VariableListDataResponse>(data: response);
						}
						catch (Exception ex)
						{
								Log.Error(ex, ex.Message);
								return new ResponseResult<VariableListDataResponse>("Failed to add a record to the list.");
						}
				}
				
				public async Task<ResponseResult> UpdateVariableListItem(int userGroupId, string listName, int rowId, Dictionary<string, object> data)
				{
						try
						{
								// The row id travels as the instruction's LineNumber.
								var instructionSet = new ObdenixHUBDataInstructionSet();
								var instructions = new ObdenixHUBDataListInstruction(listName)
								{
										LineNumber = rowId,
										OpCode = ObdenixHUBDataListInstructionType.Update,
										Data = data.ToDictionary(kvp => kvp.Key, kvp => ((JsonElement)kvp.Value).ConvertToParameterValue())
								};
								instructionSet.ListInstructions.Add(instructions);
								instructionSet.Validate();
								var (_, effectedRows) = await _obdenixDatabase.SharedVariableListRepository.SaveUserSharedVariableListDataAsync(instructionSet, userGroupId: userGroupId);
								// A row id that matches nothing is answered with 400 instead of an
								// exception.
								if (effectedRows == 0)
								{
										return new ResponseResult("No record found to update with the given row ID", statusCode: 400);
								}
								
								// Box sends only the updated row id over MQTT; the other branch
								// passes the instruction set with no inserted ids.
								if (ApplicationContext.CurrentProject == ProjectType.Box)
								{
										await this.PublishMqttListDataAsync(updatedIds: new List<long>(1) { rowId }, listName: listName);
								}
								else
								{
										await _mediator.Publish(new ListChangesNotification
										{
												InstructionSet = instructionSet,
												InsertedRecordIds = null
										});
								}
								return new ResponseResult<bool>(data: true);
						}
						catch (Exception ex)
						{
								Log.Error(ex, ex.Message);
								return new ResponseResult("Failed to update a record.");
						}
				}
				
				public async Task<ResponseResult> DeleteVariableListItem(int userGroupId, string dataSourceName, int lineNumber)
				{
						try
						{
								// A delete instruction carries no Data, only the target line
								// number.
								var instructionSet = new ObdenixHUBDataInstructionSet();
								var instructions = new ObdenixHUBDataListInstruction(dataSourceName)
								{
										LineNumber = lineNumber,
										OpCode = ObdenixHUBDataListInstructionType.Delete,
								};
								instructionSet.ListInstructions.Add(instructions);
								instructionSet.Validate();
								var (_, effectedRows) = await _obdenixDatabase.SharedVariableListRepository.SaveUserSharedVariableListDataAsync(instructionSet, userGroupId: userGroupId);
								// As with update, zero affected rows means the line number matched
								// no record.
								if (effectedRows == 0)
								{
										return new ResponseResult("No record found to delete with the given row ID", statusCode: 400);
								}
								
								// Box announces the removal by row id over MQTT; other projects
								// receive the instruction set through the mediator.
								if (ApplicationContext.CurrentProject == ProjectType.Box)
								{
										await this.PublishMqttListDataAsync(deletedRowIds: new[] { lineNumber }, listName: dataSourceName);
								}
								else
								{
										await _mediator.Publish(new ListChangesNotification
										{
												InstructionSet = instructionSet,
												InsertedRecordIds = null
										});
								}
								return new ResponseResult<bool>(data: true);
						}
						catch (Exception ex)
						{
								Log.Error(ex, ex.Message);
								return new ResponseResult("Failed to delete a record.");
						}
				}

		    #region External Web APIs
				public async Task<ResponseResult> GetSharedVariableListsByUserGroupKeyAsync(string userGroupKey)
				{
						try
						{
								// Lists are sorted by name, and only their id and name are
								// returned.
								var lists = (await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListsAsync(userGroupKey)).OrderBy(x => x.Name);
								List<VariableListResponse> response = new List<VariableListResponse>();
								foreach (var mList in lists)
								{
										var vList = new VariableListResponse()
										{
												Id = mList.SharedVariableListId,
												Name = mList.Name
										};
										response.Add(vList);
								}
								
								return new ResponseResult<List<VariableListResponse>>(data: response);
						}
						catch (Exception ex)
						{
								Log.Error(ex, ex.Message);
								return new ResponseResult(error: ResourcesHelper.GetValue("_General_GettingSharedVariableListsIsFailed"));
						}
				}
				
				public async Task<ResponseResult> GetSharedVariableListDataByUserGroupKeyAsync(string userGroupKey,
						string name, string? sortColumn = null, string? sortOrder = null, int? maxRows = null,
						int? skipRows = null, string? sqlScript = null, string? format = null)
				{
						// Only the exact string "asc" sorts ascending; null, "desc" or "ASC" all
						// pass false. The call forwards an empty column list with the sort column
						// and script.
						return await GetSharedVariableListDataByUserGroupKeyAsync(userGroupKey, name, sortOrder == "asc",
								maxRows, null,
								new()
								{
										Columns = new(),
										SortColumnName = sortColumn,
										SqlScript = sqlScript
								}, skipRows, format);
				}
		    #endregion
		}
}
