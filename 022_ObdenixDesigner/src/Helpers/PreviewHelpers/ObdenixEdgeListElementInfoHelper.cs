/*
 * Keeps a live preview table for a list of edge devices, with one row per named mapping entry,
 * updated by events from one connection per device of a known edge type. GetPreviewDataAsync
 * rebuilds the mapping and an empty table, subscribes to every connection, connects them in
 * parallel and reports all failures together. After that, data and state events fill the matching
 * rows until CloseConnections unsubscribes, closes and clears everything. A single-slot semaphore
 * keeps the event handlers from running while subscription or teardown walks the mapping.
 * SaveItemsToListElement copies the current rows back into the element's items.
 */
using Obdenix.Common.Core.DataClients;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core.DataClients.ObdenixEdge;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using ConnectionState = Obdenix.Common.Core.DataClients.ConnectionState;

namespace Obdenix.Designer.Helpers.PreviewHelpers
{
	internal class ObdenixEdgeListElementInfoHelper 
		: ElementInfoHelper<EdgeListElementInfo>, INotifyPropertyChanged
	{
		private bool _running;
		/// <summary>
		/// Taken by each event handler, by the subscription loop and by CloseConnections; only one
		/// holder at a time.
		/// </summary>
		private SemaphoreSlim _edgeEventSemaphore;
		/// <summary>
		/// Keys are the live connections, values the mapping entries whose Name selects the table
		/// row; entries without a usable device have no key.
		/// </summary>
		private Dictionary<ObdenixEdgeConnection, ObdenixEdgeMappingInfoObject> _connectionsMapping;
		private ObdenixHubInfo _hubInfo;
		
		public event PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises PropertyChanged on every set, even when the value is unchanged; set true when
		/// subscription starts and false at the end of CloseConnections.
		/// </summary>
		public bool Running
		{
			get => _running;
			set
			{
				_running = value;
				RaisePropertyChanged(nameof(Running));
			}
		}
		
		internal ObdenixEdgeListElementInfoHelper(EdgeListElementInfo elementInfo, ObdenixHubInfo hubInfo) 
			: base(elementInfo)
		{
			_hubInfo = hubInfo;
			_connectionsMapping = new Dictionary<ObdenixEdgeConnection, ObdenixEdgeMappingInfoObject>();
			Running = false;
			_edgeEventSemaphore = new SemaphoreSlim(1, 1);
		}

		public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
		{
			await base.GetPreviewDataAsync(cancellationToken).ConfigureAwait(false);

			// CreateMapping closes and clears any earlier connections before adding new ones, and
			// the table is built afterwards so every row starts with Connected false.
			CreateMapping();
			GetEmptyDataTable();

			// Cancelling the token closes every connection, including ones already connected; the
			// registration is removed when this block ends.
			using (cancellationToken.Register(() => CloseConnections()))
			{
				try
				{
					Running = true;
					var errorList = new List<string>();
					var taskList = new List<Task>();
					// The semaphore is held only while handlers are attached and connect tasks are
					// queued, so events raised by early connections wait until every connection is
					// subscribed.
					await _edgeEventSemaphore.WaitAsync().ConfigureAwait(false);
					try
					{
					foreach (var conMapEntry in _connectionsMapping)
					{
						var connection = conMapEntry.Key;
						if (connection != null)
						{
							connection.NewEdgeData += OnNewEdgeDataAsync;
							connection.ConnectionStateChanged += OnEdgeConnectionStateChangedAsync;
							
							var device = conMapEntry.Value?.Device;
							if (device is not null)
							{
								// Each connect runs on its own task. A connection that ends in the
								// Error state or throws adds a line to the shared, locked
								// errorList, while cancellation adds nothing.
								taskList.Add(Task.Run(async () =>
								{
									try
									{
										await connection.ConnectAsync(_hubInfo, true, cancellationToken).ConfigureAwait(false);
										connection.Run();
										if (connection.ConnectionState == ConnectionState.Error)
										{
											lock (errorList)
											{
												errorList.Add(ResourcesHelper.GetValue("_General_ConnectionTo_0_HasFailed", device.Name));
											}
										}
									}
									catch (OperationCanceledException) { }
									catch (Exception ex)
									{
										lock (errorList)
										{
											errorList.Add($"{conMapEntry.Value.Name}: {ex.Message}");
										}
									}
								}, cancellationToken));
							}
						}
					}
					}
					finally
					{
						_edgeEventSemaphore.Release();
					}
					// Awaited after the release so connection events can already update rows while
					// the remaining connects are still in progress.
					await Task.WhenAll(taskList).ConfigureAwait(false);
					
					if (errorList.Any())
					{
						var errorMessage = ResourcesHelper.GetValue("ObdenixEdgeElementInfoHelper_AtLeastOneEdgeCouldNotBeConnectedTo") + ":";
						foreach (var error in errorList)
						{
							errorMessage += $"\n\n{error}";	
						}

						// Connections stay open when at least one succeeded, and all are closed
						// only when none is connected. With three devices and one failure, the two
						// good ones keep streaming even though the message is still thrown.
						if (_connectionsMapping.Keys.All(c => c.ConnectionState != ConnectionState.Connected))
						{
							CloseConnections();
						}
						
						throw new MessageException(errorMessage);
					}
				}
				catch (Exception ex)
				{
					// Every failure, including the combined connection message, is logged under
					// the ObdenixEdge category before being rethrown.
					SettingsHelper.LogException(ex, "ObdenixEdge");
					throw;
				}
			}
		}

		public void CloseConnections()
		{
			// Takes the semaphore synchronously, so any handler already inside finishes its row
			// update before connections are closed and the mapping cleared.
			_edgeEventSemaphore.Wait();
			try
			{
			foreach (var convectionEntry in _connectionsMapping)
			{
				var connection = convectionEntry.Key;
				if (connection != null)
				{
					connection.Close();
					connection.NewEdgeData -= OnNewEdgeDataAsync;
					connection.ConnectionStateChanged -= OnEdgeConnectionStateChangedAsync;
				}
			}
			
			if (LastPreviewData?.DataTable != null)
			{
				foreach (DataRow row in LastPreviewData.DataTable.Rows)
				{
					// Rows stay in the table but all read as disconnected, since the handlers are
					// detached and no further state events reach this helper.
					row["Connected"] = false;
				}
			}
			
			_connectionsMapping.Clear();
			}
			finally
			{
				_edgeEventSemaphore.Release();
			}
			Running = false;
		}

		public void GetEmptyDataTable()
		{
			// The previous preview data is disposed before being replaced, so no caller may keep
			// using the old table.
			LastPreviewData?.Dispose();
			var dataTable = new DataTable("Result");
			// InitializeRows writes Name, ID and Connected, so the regenerated column list must
			// contain those columns.
			ElementInfo.GenerateColumnsForType();
			foreach (var column in ElementInfo.Columns)
			{
				dataTable.Columns.Add(column.Name, column.DataType switch
				{
					DataElementInfoTypes.Number => typeof(double),
					DataElementInfoTypes.Boolean => typeof(bool),
					_ => typeof(string),
				});
			}

			InitializeRows(dataTable);
			LastPreviewData = new ElementInfoPreviewData
			{
				DataTable = dataTable
			};
		}
		
		private void InitializeRows(DataTable dataTable)
		{
			foreach (var mapEntry in ElementInfo.DevicesMapping)
			{
				// Entries with an empty name get no row, and CreateMapping gives them no
				// connection either; an entry with no device still gets a row with an empty ID.
				if (!string.IsNullOrEmpty(mapEntry.Name))
				{
					var newRow = dataTable.NewRow();
					newRow["Name"] = mapEntry.Name;
					newRow["ID"] = mapEntry.Device?.Identifier ?? string.Empty;
					newRow["Connected"] = false;
					dataTable.Rows.Add(newRow);
				}
			}
		}

		private void CreateMapping()
		{
			CloseConnections();

			foreach (var mapEntry in ElementInfo.DevicesMapping)
			{
				if (!string.IsNullOrEmpty(mapEntry.Name))
				{
					var device = mapEntry.Device;
					// Devices of the Unknown edge type still get a row but never get a connection,
					// so their row is never updated.
					if (device is { EdgeType: not ObdenixEdgeType.Unknown })
					{
						_connectionsMapping.Add(new ObdenixEdgeConnection(device), mapEntry);
					}
				}
			}
		}

		/// <summary>
		/// Finds the first row whose Name equals the sending connection's entry and overwrites its
		/// device-specific columns. An ADC edge writes four port values, an Edge1 device writes
		/// eight inputs and outputs plus Text, and other edge types change nothing.
		/// </summary>
		private async void OnNewEdgeDataAsync(object sender, NewEdgeDataEventArgs args)
		{
			var dataTable = LastPreviewData?.DataTable;
			// This check sits before the try, so an exception here occurs without the semaphore
			// taken and nothing is released.
			if (dataTable == null)
			{
				throw new NullReferenceException(ResourcesHelper.GetValue("_General_CannotFindDataTableForPreviewData"));
			}
			
			try
			{
				await _edgeEventSemaphore.WaitAsync().ConfigureAwait(false);

				if (sender is ObdenixEdgeConnection con)
				{
					// The connection is missing if it was removed from the mapping by
					// CloseConnections while this event was queued; the event is then ignored.
					if (!_connectionsMapping.TryGetValue(con, out var mapEntry))
					{
						return;
					}
					var nameColumn = dataTable.Columns["Name"];
					foreach (DataRow row in dataTable.Rows)
					{
						if (row[nameColumn].Equals(mapEntry.Name))
						{
							if (mapEntry.Device!.EdgeType == ObdenixEdgeType.EdgeAdc)
							{
								var adcData = args.Data as ObdenixEdgeAdcData;
								
								// PortData entries 0 to 3 go to Port1 to Port4 in order; a payload
								// with fewer than four entries throws here.
								row["Port1"] = adcData!.PortData[0].Value;
								row["Port2"] = adcData.PortData[1].Value;
								row["Port3"] = adcData.PortData[2].Value;
								row["Port4"] = adcData.PortData[3].Value;
							}
							else if (mapEntry.Device!.EdgeType==ObdenixEdgeType.Edge1)
							{
								var data = args.DataJson;
								// Each flag is read from the JSON as text and must be "true" or
								// "false" in any casing, otherwise bool.Parse throws.
								row["IN0"] = bool.Parse((string)data.SelectToken("In.IN0"));
								row["IN1"] = bool.Parse((string)data.SelectToken("In.IN1"));
								row["IN2"] = bool.Parse((string)data.SelectToken("In.IN2"));
								row["IN3"] = bool.Parse((string)data.SelectToken("In.IN3"));
								row["OUT0"] = bool.Parse((string)data.SelectToken("Out.OUT0"));
								row["OUT1"] = bool.Parse((string)data.SelectToken("Out.OUT1"));
								row["OUT2"] = bool.Parse((string)data.SelectToken("Out.OUT2"));
								row["OUT3"] = bool.Parse((string)data.SelectToken("Out.OUT3"));
								row["Text"] = (string)data.SelectToken("Text");
							}
							
							break;
						}
					}
				}
				else
				{
					throw new NullReferenceException(ResourcesHelper.GetValue("ObdenixEdgeElementInfoHelper_ConnectionNotFoundInConnectionsMap"));
				}
			}
			finally
			{
				_edgeEventSemaphore.Release();
			}
		}

		private async void OnEdgeConnectionStateChangedAsync(object sender, ConnectionStateChangedEventArgs args)
		{
			var dataTable = LastPreviewData?.DataTable;
			if (dataTable == null)
			{
				throw new NullReferenceException(ResourcesHelper.GetValue("_General_CannotFindDataTableForPreviewData"));
			}
			
			try
			{
				await _edgeEventSemaphore.WaitAsync().ConfigureAwait(false);
				
				if (sender is ObdenixEdgeConnection con)
				{
					if (!_connectionsMapping.TryGetValue(con, out var mapEntry))
					{
						return;
					}
					var nameColumn = dataTable.Columns["Name"];
					foreach (DataRow dataTableRow in dataTable.Rows)
					{
						if (dataTableRow[nameColumn].Equals(mapEntry.Name))
						{
							// Only the Connected state shows true; every other state, including
							// errors, shows false.
							dataTableRow["Connected"] = args.NewConnectionState == ConnectionState.Connected;
							break;
						}
					}
				}
				else
				{
					throw new NullReferenceException(ResourcesHelper.GetValue("ObdenixEdgeElementInfoHelper_ConnectionNotFoundInConnectionsMap"));
				}
			}
			finally
			{
				_edgeEventSemaphore.Release();
			}
		}
		
		public void SaveItemsToListElement()
		{
			ElementInfo.Items.Clear();
			// Rebuilds Items from scratch, one object per row with one typed item per column. A
			// DBNull cell becomes 0, false or an empty string, so a row never updated by an event
			// saves as zeros.
			foreach (DataRow row in LastPreviewData!.DataTable.Rows)
			{
				var objectElement = new ObjectElementInfo();
				foreach (DataColumn column in LastPreviewData.DataTable.Columns)
				{
					DataElementInfo newItem;
						
					if (column.DataType == typeof(double))
						newItem = new NumberElementInfo(column.ColumnName, (row[column] as double?).GetValueOrDefault());
					else if (column.DataType == typeof(bool))
						newItem = new BooleanElementInfo(column.ColumnName, (row[column] as bool?).GetValueOrDefault());
					else
						newItem = new StringElementInfo(column.ColumnName, row[column] as string ?? string.Empty);
					
					objectElement.Add(newItem);
				}
				ElementInfo.Items.Add(objectElement);
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// After the base disposal all connections are closed and unsubscribed, which blocks
			// until any running handler releases the semaphore.
			CloseConnections();
		}
	}
}
