/*
 * Upgrades package JSON written in older formats and imports OPC UA certificates that older
 * packages kept as loose files. MQTT list elements are rewritten to the advanced message type with
 * deduplicated subscription topics. Old OPC UA list elements are folded into a single
 * CommunicationInformation object built from either their subscriptions or their variables.
 * Dataflow applied steps are restructured, and renamed properties, old button types and
 * unsupported chart controls are replaced or removed. The string-based helpers match exact text
 * such as "\"Key\": value", so they rely on the spacing that indented Newtonsoft serialization
 * produces. Warnings and errors go to LoadingSummary.Current when one is active; otherwise each is
 * shown in a message box over the main window.
 */
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.X509Certificates;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static Obdenix.Runtime.OpcUaHelper;

namespace Obdenix.Designer.ExitPoints;

public static partial class PackageLoadingExitPoints
{
	/// <summary>
	/// Returns null for null input. Each MqttListElementInfo element that lacks MessageType gets a
	/// flattened Subscriptions collection, loses Script, gets MessageType "Advanced" and an empty
	/// Value array. Because MessageType marks an element as already converted, running this a
	/// second time leaves those elements alone.
	/// </summary>
	private static string UpdateMqtt(string json)
	{
		if (json == null)
		{
			return null;
		}
		JObject jObject = JsonConvert.DeserializeObject(json) as JObject;
		// Without a Data.Elements array, nothing is converted and the parsed document is simply
		// re-serialized.
		if (!(jObject["Data"]?["Elements"] is JArray elements))
		{
			return jObject.ToString();
		}
		foreach (JObject element in elements)
		{
			string elementTypeName = element.Value<string>("ElementTypeName");
			if (string.IsNullOrEmpty(elementTypeName) || !elementTypeName.Equals("MqttListElementInfo", StringComparison.InvariantCulture) || element.ContainsKey("MessageType"))
			{
				continue;
			}
			if (element["Subscriptions"] is JArray subscriptions)
			{
				MqttListElementSubscriptionTopicInfoCollection collection = new MqttListElementSubscriptionTopicInfoCollection();
				// The counter only advances when a topic is actually added, so titles run t_0,
				// t_1, … without gaps across all subscriptions of the element.
				int topicIndex = 0;
				foreach (JToken subscription in subscriptions)
				{
					if (((JObject)subscription)["Topics"] is JArray topics)
					{
						foreach (JObject topic in topics)
						{
							string topicFilter = topic.Value<string>("Value");
							string qosLevelName = topic.Value<string>("QosLevel");
							if (!string.IsNullOrEmpty(topicFilter))
							{
								// A missing QosLevel defaults to AtLeastOnce; a name that is not
								// an MqttQualityOfServiceLevel member makes Enum.Parse throw.
								MqttQualityOfServiceLevel qosLevel = (MqttQualityOfServiceLevel)Enum.Parse(typeof(MqttQualityOfServiceLevel), qosLevelName ?? "AtLeastOnce");
								List<MqttListElementSubscriptionTopicInfo> subscriptionsByTopic = collection.GetSubscriptionsByTopic(topicFilter);
								// A repeated topic filter keeps a single entry and raises its QoS
								// to the higher level. Example: "a/b" AtMostOnce followed by "a/b"
								// ExactlyOnce yields one entry t_0 with ExactlyOnce, because the
								// comparison uses the enum's numeric order.
								if (subscriptionsByTopic.Count > 0)
								{
									{
										foreach (MqttListElementSubscriptionTopicInfo existingTopic in subscriptionsByTopic)
										{
											if (qosLevel > existingTopic.QosLevel)
											{
												existingTopic.QosLevel = qosLevel;
											}
										}
										// Skips the Add, so a duplicate consumes no title index.
										continue;
									}
								}
								collection.Add(new MqttListElementSubscriptionTopicInfo
								{
									Title = $"t_{topicIndex++}",
									TopicFilter = topicFilter,
									QosLevel = qosLevel
								});
							}
						}
					}
				}
				// The old nested subscription/topic structure is replaced by the serialized flat
				// collection. Elements that have no Subscriptions array still get the Script,
				// MessageType and Value changes below.
				element.Remove("Subscriptions");
				element.Add("Subscriptions", JArray.FromObject(collection));
			}
			element.Remove("Script");
			element.Add("MessageType", new JValue("Advanced"));
			element.Remove("Value");
			element.Add("Value", new JArray());
		}
		return jObject.ToString();
	}

	/// <summary>
	/// This is a plain text replacement, so it only catches the exact "\"ControlTypeName\": \"…\""
	/// spacing.
	/// </summary>
	private static string RemoveOldButtons(string json)
	{
		json = json.Replace("\"ControlTypeName\": \"ButtonFlatInfo\"", "\"ControlTypeName\": \"ButtonInfo\"");
		return json.Replace("\"ControlTypeName\": \"SfButtonInfo\"", "\"ControlTypeName\": \"ButtonInfo\"");
	}

	/// <summary>
	/// Merges each run of consecutive old-format change-type steps (those without ColumnDataTypes)
	/// into one step. Example: C1 (A, Int) and C2 (B, String) followed by X become one step with
	/// ColumnNames "[A][B]", ColumnDataTypes "Int,String" and ColumnDefaultValues [dA, dB],
	/// inserted before X.
	/// </summary>
	private static string ReplaceDataflowOldColumnTypeChangeStructure(JObject jsonObject)
	{
		foreach (JToken element in jsonObject["Data"]["Elements"])
		{
			JToken appliedSteps = element["AppliedSteps"];
			if (appliedSteps == null)
			{
				continue;
			}
			List<JToken> changeTypeRun = new List<JToken>();
			bool inRun = false;
			int stepCount = appliedSteps.Count();
			for (int i = 0; i < stepCount; i++)
			{
				JToken step = appliedSteps[i];
				string stepTypeName = step["AppliedStepTypeName"].Value<string>() ?? string.Empty;
				// A change-type step that already has ColumnDataTypes is in the new format, so it
				// is not added to the run.
				if (stepTypeName == "QueryListElementAppliedStepChangeTypeInfo" && step["ColumnDataTypes"] == null)
				{
					inRun = true;
					changeTypeRun.Add(step);
				}
				if (!inRun)
				{
					continue;
				}
				// A run is closed at the first step of another type or at the last step. If the
				// last step belongs to the run, it is removed together with the rest of the run. A
				// closing step of another type is kept after the merged step.
				if (!(stepTypeName == "QueryListElementAppliedStepChangeTypeInfo") || i == stepCount - 1)
				{
					string[] columnNames = changeTypeRun.Select((JToken appS) => appS["ColumnName"].Value<string>()).ToArray();
					string[] columnDataTypes = changeTypeRun.Select((JToken appS) => appS["ColumnDataType"].Value<string>()).ToArray();
					// A missing ColumnDefaultValue adds a null entry, which keeps the defaults
					// aligned by position with the names and types.
					IEnumerable<string> columnDefaultValues = changeTypeRun.Select((JToken appS) => appS["ColumnDefaultValue"]?.Value<string>());
					JArray defaultValuesArray = new JArray();
					string columnNamesText;
					foreach (string defaultValue in columnDefaultValues)
					{
						defaultValuesArray.Add(defaultValue);
					}
					JObject mergedStep = new JObject
					{
						["ColumnDataTypes"] = string.Join(",", columnDataTypes),
						["ColumnDefaultValues"] = defaultValuesArray
					};
					// Starting from null is fine here, because C# string concatenation treats null
					// as empty; the first name yields just "[A]".
					columnNamesText = null;
					foreach (string columnName in columnNames)
					{
						columnNamesText += "[" + columnName + "]";
					}
					mergedStep["ColumnNames"] = columnNamesText;
					mergedStep["AppliedStepTypeName"] = "QueryListElementAppliedStepChangeTypeInfo";
					step.AddBeforeSelf(mergedStep);
					// The merged step now sits before the current step, and the changeTypeRun.Count steps
					// it replaces are removed below, so the index and length shrink by changeTypeRun.Count
					// - 1. Example: steps [C1,C2,C3,X] at i=3 gives one merged step plus X; i
					// becomes 1 and stepCount 2, so the loop resumes at X's successor.
					i -= changeTypeRun.Count - 1;
					stepCount -= changeTypeRun.Count - 1;
					changeTypeRun.ForEach(delegate(JToken JToken)
					{
						JToken.Remove();
					});
					changeTypeRun = new List<JToken>();
					inRun = false;
				}
			}
		}
		return jsonObject.ToString();
	}

	/// <summary>
	/// Every CanPush flag becomes a CanWrite/CanRead pair with the same value. The comma inserted
	/// between them keeps the surrounding object valid JSON.
	/// </summary>
	private static string SplitPushPermissionInReadWrite(string json)
	{
		json = json.Replace("\"CanPush\": true", "\"CanWrite\": true,\n\"CanRead\": true");
		return json.Replace("\"CanPush\": false", "\"CanWrite\": false,\n\"CanRead\": false");
	}

	/// <summary>
	/// Reads the top-level Screens array and removes the controls of the listed chart types.
	/// </summary>
	private static string RemoveOldCharts(string json)
	{
		JObject jObject = JsonConvert.DeserializeObject(json) as JObject;
		JArray screens = jObject["Screens"] as JArray;
		// Matches are collected first and removed after the loops, because removing from Controls
		// while it is being enumerated would modify the collection under the foreach.
		List<JToken> oldCharts = new List<JToken>();
		foreach (JToken screen in screens)
		{
			foreach (JToken control in screen["Controls"] as JArray)
			{
				JValue controlTypeName = control["ControlTypeName"] as JValue;
				if (controlTypeName.Value.Equals("PieChartInfo") || controlTypeName.Value.Equals("ClusteredBarChartInfo") || controlTypeName.Value.Equals("ClusteredColumnChartInfo") || controlTypeName.Value.Equals("RadialGaugeChartInfo") || controlTypeName.Value.Equals("DoughnutChartInfo") || controlTypeName.Value.Equals("StackedBarChartInfo") || controlTypeName.Value.Equals("StackedColumnChartInfo"))
				{
					oldCharts.Add(control);
				}
			}
		}
		bool removedAny = false;
		foreach (JToken oldChart in oldCharts)
		{
			oldChart.Remove();
			removedAny = true;
		}
		// Only one warning is issued, however many charts were removed.
		if (removedAny)
		{
			if (LoadingSummary.Current != null)
			{
				LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("PackageLoadingExitPoints_ChartsThatAreInThisPackageAreNoLongerSupportedAndHaveBeenRem"));
			}
			else
			{
				MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("PackageLoadingExitPoints_ChartsThatAreInThisPackageAreNoLongerSupportedAndHaveBeenRem"));
			}
		}
		return jObject.ToString();
	}

	/// <summary>
	/// Converts each old OpcUAListElementInfo element (note the capital "UA") that lacks
	/// MessageType. The element is renamed at the end, so converted elements are skipped on later
	/// runs. Subscriptions take priority over variables; a captured Refreshed script is merged with
	/// the subscription scripts.
	/// </summary>
	private static string UpdateOpcUa(string json)
	{
		if (json == null)
		{
			return null;
		}
		JObject jObject = JsonConvert.DeserializeObject(json) as JObject;
		if (!(jObject["Data"]?["Elements"] is JArray elements))
		{
			return jObject.ToString();
		}
		_ = new List<JObject>();
		foreach (JObject element in elements)
		{
			string elementTypeName = element.Value<string>("ElementTypeName");
			if (string.IsNullOrEmpty(elementTypeName) || !elementTypeName.Equals("OpcUAListElementInfo", StringComparison.InvariantCulture) || element.ContainsKey("MessageType"))
			{
				continue;
			}
			if (element.Value<string>("Name") == null)
			{
				_ = string.Empty;
			}
			// QueueSubscriptionColumns true selects Simple; any other value selects Advanced. Only
			// Advanced elements can take the variables branch below.
			OpcUaMessageType messageType = (element.Value<bool>("QueueSubscriptionColumns") ? OpcUaMessageType.Simple : OpcUaMessageType.Advanced);
			int queueSize = element.Value<int>("QueueSize");
			element.GetValue("Endpoint", StringComparison.InvariantCulture);
			element.GetValue("Session", StringComparison.InvariantCulture);
			element.GetValue("ApplicationInstance", StringComparison.InvariantCulture);
			JToken columns = element.GetValue("Columns", StringComparison.InvariantCulture);
			JToken values = element.GetValue("Value", StringComparison.InvariantCulture);
			if (messageType == OpcUaMessageType.Simple)
			{
				columns.ToList();
				values.ToList();
			}
			element.Value<string>("Save");
			string refreshedScript = string.Empty;
			// The old Refreshed event is pulled out so its script can be rebuilt below together
			// with the subscription scripts.
			if (element["Events"] is JArray oldEvents)
			{
				foreach (JToken oldEvent in oldEvents)
				{
					if (oldEvent.Value<string>("Name").Equals("Refreshed", StringComparison.InvariantCulture))
					{
						refreshedScript = oldEvent.Value<string>("Script");
						oldEvent.Remove();
						break;
					}
				}
			}
			string communicationInformationJson = string.Empty;
			// The property pattern matches only a Subscriptions array that has at least one entry.
			if (element["Subscriptions"] is JArray { HasValues: not false })
			{
				// When both variables and subscriptions exist, an error is reported and only the
				// subscriptions are converted. The variables branch requires
				// communicationInformationJson to still be empty.
				if (element["VariablesData"]?["Variables"] is JArray { HasValues: not false })
				{
					if (LoadingSummary.Current != null)
					{
						LoadingSummary.Current.AddError(ResourcesHelper.GetValue("PackageLoadingExitPoints_WeUpdatedOurOPCUADatasource_YouWereUsingVariablesAndSubscrip"));
					}
					else
					{
						MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("PackageLoadingExitPoints_WeUpdatedOurOPCUADatasource_YouWereUsingVariablesAndSubscrip"));
					}
				}
				// All old subscriptions collapse into a single subscription info, and its timing
				// settings come from the first subscription only.
				OpcUaListElementSubscriptionInfo opcUaListElementSubscriptionInfo = (OpcUaListElementSubscriptionInfo)OpcUaListElementCommunicationInfoFactory.CreateFromCommunicationType(OpcUaCommunicationType.Subscription);
				if (element["Subscriptions"].First()["Settings"] is JObject settings)
				{
					opcUaListElementSubscriptionInfo.KeepAliveCount = settings.Value<uint>("KeepAliveCount");
					opcUaListElementSubscriptionInfo.PublishingInterval = settings.Value<int>("PublishingInterval");
					opcUaListElementSubscriptionInfo.Priority = settings.Value<byte>("Priority");
					opcUaListElementSubscriptionInfo.LifetimeCount = settings.Value<uint>("LifetimeCount");
					opcUaListElementSubscriptionInfo.MaxNotificationsPerPublish = settings.Value<uint>("MaxNotificationsPerPublish");
				}
				// The script starts with a localized header and gains each non-empty subscription
				// script after a blank line.
				string accumulatedScripts = ResourcesHelper.GetValue("_General__AccumulatedScriptsOfAllPreviousSubscriptions_");
				int subscriptionNumber = 1;
				foreach (JToken subscription in element["Subscriptions"])
				{
					// Item titles are this prefix plus the last segment of the item's ID path.
					// Example: "Objects/Server/Status" in the second subscription becomes
					// "Sub2_Status".
					string titlePrefix = $"Sub{subscriptionNumber++}_";
					string subscriptionScript = subscription.Value<string>("Script") ?? string.Empty;
					if (!string.IsNullOrEmpty(subscriptionScript))
					{
						accumulatedScripts = accumulatedScripts + "\r\n\r\n" + subscriptionScript;
					}
					_ = new JArray();
					_ = new JArray();
					if (subscription["Items"] is JArray subscriptionItems)
					{
						foreach (JToken subscriptionItem in subscriptionItems)
						{
							NodeId nodeId = new NodeId(subscriptionItem.Value<string>("Identifier"));
							// A missing Type counts as Variable; unparseable text becomes
							// Unspecified.
							if (!Enum.TryParse<NodeClass>(subscriptionItem.Value<string>("Type") ?? "Variable", out var nodeClass))
							{
								nodeClass = NodeClass.Unspecified;
							}
							OpcUaListElementSubscriptionItemEventInfoCollection opcUaListElementSubscriptionItemEventInfoCollection = JsonHelper.DeserializeObject<OpcUaListElementSubscriptionItemEventInfoCollection>((subscriptionItem["Events"] ?? ((object)new JArray())).ToString());
							string nodeIdString = nodeId.ToIdentifierString();
							string itemPath = subscriptionItem.Value<string>("ID");
							string itemName = itemPath.Split('/').Last();
							// Items are deduplicated by identifier string, so a node that appears
							// in several subscriptions keeps the title and events from its first
							// occurrence.
							if (!opcUaListElementSubscriptionInfo.ItemCollection.Any((OpcUaListElementCommunicationItemInfo i) => i.NodeIdentifier.Equals(nodeIdString, StringComparison.InvariantCulture)))
							{
								string title = titlePrefix + itemName;
								opcUaListElementSubscriptionInfo.ItemCollection.Add(new OpcUaListElementCommunicationItemInfo
								{
									DataType = OpcUaDataType.Undefined,
									NamespaceUri = subscriptionItem.Value<string>("NamespaceUri") ?? string.Empty,
									NodeId = nodeId,
									NodeIdentifier = nodeIdString,
									NodeIdentifierType = nodeId.IdType,
									NodeClass = nodeClass,
									Title = title,
									Path = itemPath,
									Events = opcUaListElementSubscriptionItemEventInfoCollection
								});
							}
						}
					}
					// This runs once per subscription. The first pass adds a Refreshed event and
					// later passes overwrite its script, so the final value covers all
					// subscriptions. Example: old Refreshed "A" with subscription scripts "B" and
					// "C" gives "A", header, "B" and "C", each separated by a blank line.
					if (element["Events"] is JArray events)
					{
						string refreshedEventScript = string.Empty;
						if (!string.IsNullOrEmpty(refreshedScript))
						{
							refreshedEventScript = refreshedScript;
						}
						// If no subscription had a script, the text still equals the bare header,
						// and only the old Refreshed script is used.
						if (!accumulatedScripts.Equals(ResourcesHelper.GetValue("_General__AccumulatedScriptsOfAllPreviousSubscriptions_"), StringComparison.InvariantCulture))
						{
							if (!string.IsNullOrEmpty(refreshedEventScript))
							{
								refreshedEventScript += "\r\n\r\n";
							}
							refreshedEventScript += accumulatedScripts;
						}
						bool refreshedEventFound = false;
						foreach (JToken existingEvent in events)
						{
							if (existingEvent.Value<string>("Name").Equals("Refreshed", StringComparison.InvariantCulture))
							{
								existingEvent["Script"] = refreshedEventScript;
								refreshedEventFound = true;
								break;
							}
						}
						if (!refreshedEventFound)
						{
							JObject refreshedEvent = new JObject
							{
								{ "Name", "Refreshed" },
								{ "Script", refreshedEventScript }
							};
							events.Add(refreshedEvent);
						}
					}
					// Re-serialized after every subscription; the value left after the last one
					// holds every item.
					communicationInformationJson = JsonHelper.SerializeModel(opcUaListElementSubscriptionInfo);
				}
			}
			if (messageType == OpcUaMessageType.Advanced && element["VariablesData"] is JObject variablesData && variablesData["Variables"] is JArray variables && variables.HasValues && string.IsNullOrEmpty(communicationInformationJson))
			{
				OpcUaListElementVariablesInfo opcUaListElementVariablesInfo = (OpcUaListElementVariablesInfo)OpcUaListElementCommunicationInfoFactory.CreateFromCommunicationType(OpcUaCommunicationType.Variables);
				int updateInterval = variablesData.Value<int>("UpdateInterval");
				variablesData.Value<string>("Script");
				// The run-only-on-change option is not carried over, so a warning is reported.
				if (variablesData.Value<bool>("RunScriptOnlyWhenDataChanged"))
				{
					if (LoadingSummary.Current != null)
					{
						LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("PackageLoadingExitPoints_TheRefreshedScriptWillNowBeTriggeredOnEveryDataRefresh_ToTri"));
					}
					else
					{
						MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("PackageLoadingExitPoints_TheRefreshedScriptWillNowBeTriggeredOnEveryDataRefresh_ToTri"));
					}
				}
				opcUaListElementVariablesInfo.ReloadInterval = updateInterval;
				foreach (JToken variable in variables)
				{
					// A variable whose identifier cannot be parsed reports an error naming it and
					// is skipped, while the other variables still convert.
					try
					{
						string namespaceUri = variable.Value<string>("NamespaceUri");
						NodeId variableNodeId = new NodeId(variable.Value<string>("Identifier"));
						string variablePath = variable.Value<string>("ID");
						opcUaListElementVariablesInfo.ItemCollection.Add(new OpcUaListElementCommunicationItemInfo
						{
							NodeClass = NodeClass.Variable,
							NodeIdentifier = variableNodeId.ToIdentifierString(),
							NodeIdentifierType = variableNodeId.IdType,
							DataType = OpcUaDataType.Undefined,
							NamespaceUri = namespaceUri,
							Path = variablePath
						});
					}
					catch (Exception)
					{
						if (LoadingSummary.Current != null)
						{
							LoadingSummary.Current.AddError(ResourcesHelper.GetValue("PackageLoadingExitPoints_CouldNotParseIdentifier_0_OfOPCUAVariable_1_", variable.Value<string>("Identifier") ?? string.Empty, variable.Value<string>("Name") ?? string.Empty));
						}
						else
						{
							MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("PackageLoadingExitPoints_CouldNotParseIdentifier_0_OfOPCUAVariable_1_", variable.Value<string>("Identifier") ?? string.Empty, variable.Value<string>("Name") ?? string.Empty));
						}
					}
				}
				// These properties are removed only when the variables branch ran.
				element.Remove("QueueSubscriptionColumns");
				element.Remove("VariablesData");
				communicationInformationJson = JsonHelper.SerializeModel(opcUaListElementVariablesInfo);
			}
			// Methods are left in place; only a warning about their changed use is reported.
			if (element["Methods"] is JArray { HasValues: not false })
			{
				if (LoadingSummary.Current != null)
				{
					LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("PackageLoadingExitPoints_TheUseOfOPCUAMethodsHasBeenAdapted_BasedOnTheChanges_NoCompa"));
				}
				else
				{
					MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("PackageLoadingExitPoints_TheUseOfOPCUAMethodsHasBeenAdapted_BasedOnTheChanges_NoCompa"));
				}
			}
			// An element with neither subscriptions nor variables still gets an empty
			// CommunicationInformation object.
			if (string.IsNullOrEmpty(communicationInformationJson))
			{
				communicationInformationJson = "{}";
			}
			element.Add("CommunicationInformation", JToken.Parse(communicationInformationJson));
			element.Remove("ElementTypeName");
			// Remove-then-Add renames the type; the property ends up last in the element.
			element.Add("ElementTypeName", "OpcUaListElementInfo");
		}
		return jObject.ToString();
	}

	/// <summary>
	/// Maps the package folders MY, Trusted and Rejected to the My, TrustedPeople and Disallowed
	/// stores. Every file in each existing private and certs subfolder is added through
	/// X509CertificateHelper. Afterwards System/OPCUA is deleted; a failed delete is swallowed so
	/// that loading continues.
	/// </summary>
	public static void UpdateOpcUaCertificateFolder(string tempPackageFolderPath)
	{
		CertificateType certType = CertificateType.OPCUA;
		Dictionary<string, StoreName> storeNamesByFolder = new Dictionary<string, StoreName>();
		storeNamesByFolder.Add("MY", StoreName.My);
		storeNamesByFolder.Add("Trusted", StoreName.TrustedPeople);
		storeNamesByFolder.Add("Rejected", StoreName.Disallowed);
		string[] subFolders = new string[2] { "private", "certs" };
		foreach (KeyValuePair<string, StoreName> store in storeNamesByFolder)
		{
			foreach (string subPath in subFolders)
			{
				if (!Directory.Exists($"{tempPackageFolderPath}/System/OPCUA/CertificateStores/{store.Key}/{subPath}"))
				{
					continue;
				}
				DirectoryInfo directoryInfo = new DirectoryInfo($"{tempPackageFolderPath}/System/OPCUA/CertificateStores/{store.Key}/{subPath}");
				foreach (FileInfo file in directoryInfo.GetFiles())
				{
					X509CertificateHelper.AddCertificate(certType, store.Value, tempPackageFolderPath, file.FullName, string.Empty);
				}
			}
		}
		try
		{
			if (Directory.Exists(tempPackageFolderPath + "/System/OPCUA"))
			{
				Directory.Delete(tempPackageFolderPath + "/System/OPCUA", recursive: true);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// When the step type matches, a string property is replaced by an object {"Script": value}.
	/// Values that are missing or already non-string are untouched, so repeated runs change
	/// nothing.
	/// </summary>
	private static void UpdateQueryListAppliedStep(string currentAppliedStepTypeName, string appliedStepTypeName, JToken appliedStep, string propertyName)
	{
		if (!(currentAppliedStepTypeName == appliedStepTypeName))
		{
			return;
		}
		string script = string.Empty;
		JToken propertyValue = appliedStep[propertyName];
		if (propertyValue != null && propertyValue.Type == JTokenType.String)
		{
			script = propertyValue.Value<string>() ?? string.Empty;
			JObject scriptObject = new JObject
			{
				["Script"] = script
			};
			appliedStep[propertyName] = scriptObject;
		}
	}

	/// <summary>
	/// Each step is checked against all three mappings, but the type names differ, so at most one
	/// of them applies.
	/// </summary>
	private static string ReplaceDataflowOldSimpleScriptStructure(JObject jsonObject)
	{
		foreach (JToken element in jsonObject["Data"]["Elements"])
		{
			JToken appliedSteps = element["AppliedSteps"];
			if (appliedSteps == null)
			{
				continue;
			}
			int stepCount = appliedSteps.Count();
			for (int i = 0; i < stepCount; i++)
			{
				JToken step = appliedSteps[i];
				string stepTypeName = step["AppliedStepTypeName"].Value<string>() ?? string.Empty;
				UpdateQueryListAppliedStep(stepTypeName, "QueryListElementAppliedStepAddColumnInfo", step, "ColumnCreationCode");
				UpdateQueryListAppliedStep(stepTypeName, "QueryListElementAppliedStepFilterInfo", step, "RowFilterCode");
				UpdateQueryListAppliedStep(stepTypeName, "QueryListElementAppliedStepUpdateColumnInfo", step, "ColumnUpdateCode");
			}
		}
		return jsonObject.ToString();
	}

	private static string UpdateIgnoreTime(string json)
	{
		// The ".?" allows at most one character between the colon and the value. Example:
		// "\"IgnoreTimeColumns\": true" becomes "\"IgnoreTime\": true".
		json = Regex.Replace(json, "\"IgnoreTimeColumns\":.?(true|false)", "\"IgnoreTime\": $1");
		// Only an IgnoreTimeElements entry followed by a comma is removed; one that is the last
		// property of its object does not match and is left in place.
		json = Regex.Replace(json, "\"IgnoreTimeElements\":.?(true|false),", "");
		return json;
	}
}
