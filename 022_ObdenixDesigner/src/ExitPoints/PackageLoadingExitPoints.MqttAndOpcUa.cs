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
	/// Rebuilds the subscription list of old MQTT list elements into the topic-based format.
	/// Returns null for null input and the input reformatted when there is no Data.Elements array.
	/// </summary>
	private static string UpdateMqtt(string json)
	{
		if (json == null)
		{
			return null;
		}
		JObject jObject = JsonConvert.DeserializeObject(json) as JObject;
		if (!(jObject["Data"]?["Elements"] is JArray jArray))
		{
			return jObject.ToString();
		}
		foreach (JObject item in jArray)
		{
			string value = ((JToken)item).Value<string>("ElementTypeName");
			// Only old MQTT list elements are converted; the presence of MessageType marks an
			// element as already converted, which keeps a second run from rewriting it.
			if (string.IsNullOrEmpty(value) || !value.Equals("MqttListElementInfo", StringComparison.InvariantCulture) || item.ContainsKey("MessageType"))
			{
				continue;
			}
			if (item["Subscriptions"] is JArray jArray2)
			{
				MqttListElementSubscriptionTopicInfoCollection collection = new MqttListElementSubscriptionTopicInfoCollection();
				int num = 0;
				foreach (JToken item2 in jArray2)
				{
					if (((JObject)item2)["Topics"] is JArray jArray3)
					{
						foreach (JObject item3 in jArray3)
						{
							string value2 = ((JToken)item3).Value<string>("Value");
							string value3 = ((JToken)item3).Value<string>("QosLevel");
							if (!string.IsNullOrEmpty(value2))
							{
								// Missing QoS defaults to AtLeastOnce; an unknown name makes
								// Enum.Parse throw and aborts the whole update.
								MqttQualityOfServiceLevel ql = (MqttQualityOfServiceLevel)Enum.Parse(typeof(MqttQualityOfServiceLevel), value3 ?? "AtLeastOnce");
								List<MqttListElementSubscriptionTopicInfo> subscriptionsByTopic = collection.GetSubscriptionsByTopic(value2);
								if (subscriptionsByTopic.Count > 0)
								{
									{
										foreach (MqttListElementSubscriptionTopicInfo item4 in subscriptionsByTopic)
										{
											// Duplicate topics across old subscriptions collapse
											// into one entry that keeps the highest QoS level
											// seen.
											if (ql > item4.QosLevel)
											{
												item4.QosLevel = ql;
											}
										}
										continue;
									}
								}
								collection.Add(new MqttListElementSubscriptionTopicInfo
								{
									Title = $"t_{num++}",
									TopicFilter = value2,
									QosLevel = ql
								});
							}
						}
					}
				}
				item.Remove("Subscriptions");
				item.Add("Subscriptions", JArray.FromObject(collection));
			}
			item.Remove("Script");
			// Converted elements always become Advanced and their stored values are reset to an
			// empty array.
			item.Add("MessageType", new JValue("Advanced"));
			item.Remove("Value");
			item.Add("Value", new JArray());
		}
		return jObject.ToString();
	}

	private static string RemoveOldButtons(string json)
	{
		// Plain text replacement depends on the exact spacing of indented Json output; compact
		// Json with no space after the colon is left unchanged.
		json = json.Replace("\"ControlTypeName\": \"ButtonFlatInfo\"", "\"ControlTypeName\": \"ButtonInfo\"");
		return json.Replace("\"ControlTypeName\": \"SfButtonInfo\"", "\"ControlTypeName\": \"ButtonInfo\"");
	}

	/// <summary>
	/// Collapses each run of consecutive old single-column change-type steps into one step holding
	/// all columns. ColumnDataTypes is comma-joined and ColumnNames is bracket-wrapped, e.g.
	/// columns A,B typed Int,Text give "Int,Text" and "[A][B]".
	/// </summary>
	private static string ReplaceDataflowOldColumnTypeChangeStructure(JObject jsonObject)
	{
		foreach (JToken element in jsonObject["Data"]["Elements"])
		{
			JToken jToken = element["AppliedSteps"];
			if (jToken == null)
			{
				continue;
			}
			List<JToken> list = new List<JToken>();
			bool flag = false;
			int num = jToken.Count();
			for (int i = 0; i < num; i++)
			{
				JToken jToken2 = jToken[i];
				string text = jToken2["AppliedStepTypeName"].Value<string>() ?? string.Empty;
				// Only old-shape change-type steps (no ColumnDataTypes) start or extend a run;
				// already-converted steps count as a run terminator.
				if (text == "QueryListElementAppliedStepChangeTypeInfo" && jToken2["ColumnDataTypes"] == null)
				{
					flag = true;
					list.Add(jToken2);
				}
				if (!flag)
				{
					continue;
				}
				// A run of legacy change-type steps ends at the first other step or at the last
				// step. When the run ends at a non-change step, that step is not in the list and
				// the merged step is inserted before it; when it ends at the last step, that step
				// is in the list and the merged step is inserted before it and then it is removed.
				if (!(text == "QueryListElementAppliedStepChangeTypeInfo") || i == num - 1)
				{
					string[] values = list.Select((JToken appS) => appS["ColumnName"].Value<string>()).ToArray();
					string[] values2 = list.Select((JToken appS) => appS["ColumnDataType"].Value<string>()).ToArray();
					// Default values stay a list so nulls keep their position per column.
					IEnumerable<string> values3 = list.Select((JToken appS) => appS["ColumnDefaultValue"]?.Value<string>());
					JArray jArray = new JArray();
					string item;
					foreach (string item2 in values3)
					{
						jArray.Add(item2);
					}
					JObject jObject = new JObject
					{
						["ColumnDataTypes"] = string.Join(",", values2),
						["ColumnDefaultValues"] = jArray
					};
					item = null;
					string[] array = values;
					foreach (string text2 in array)
					{
						item += "[" + text2 + "]";
					}
					jObject["ColumnNames"] = item;
					jObject["AppliedStepTypeName"] = "QueryListElementAppliedStepChangeTypeInfo";
					jToken2.AddBeforeSelf(jObject);
					// The merged step now sits before the current step, and the list.Count steps
					// it replaces are removed below, so the index and length shrink by list.Count
					// - 1. Example: steps [C1,C2,C3,X] at i=3 gives one merged step plus X; i
					// becomes 1 and num 2, so the loop resumes at X's successor.
					i -= list.Count - 1;
					num -= list.Count - 1;
					list.ForEach(delegate(JToken JToken)
					{
						JToken.Remove();
					});
					list = new List<JToken>();
					flag = false;
				}
			}
		}
		return jsonObject.ToString();
	}

	private static string SplitPushPermissionInReadWrite(string json)
	{
		// Text replacement relies on the same "key": value spacing; each old flag expands into a
		// write and a read flag with the same value.
		json = json.Replace("\"CanPush\": true", "\"CanWrite\": true,\n\"CanRead\": true");
		return json.Replace("\"CanPush\": false", "\"CanWrite\": false,\n\"CanRead\": false");
	}

	/// <summary>
	/// Removes every control whose type is one of the listed chart types and warns once if any were
	/// removed. Removal happens after enumeration because removing a token while iterating its
	/// parent array throws.
	/// </summary>
	private static string RemoveOldCharts(string json)
	{
		JObject jObject = JsonConvert.DeserializeObject(json) as JObject;
		JArray jArray = jObject["Screens"] as JArray;
		List<JToken> list = new List<JToken>();
		foreach (JToken item in jArray)
		{
			foreach (JToken item2 in item["Controls"] as JArray)
			{
				JValue jValue = item2["ControlTypeName"] as JValue;
				if (((object)jValue.Value).Equals("PieChartInfo") || ((object)jValue.Value).Equals("ClusteredBarChartInfo") || ((object)jValue.Value).Equals("ClusteredColumnChartInfo") || ((object)jValue.Value).Equals("RadialGaugeChartInfo") || ((object)jValue.Value).Equals("DoughnutChartInfo") || ((object)jValue.Value).Equals("StackedBarChartInfo") || ((object)jValue.Value).Equals("StackedColumnChartInfo"))
				{
					list.Add(item2);
				}
			}
		}
		bool flag = false;
		foreach (JToken item3 in list)
		{
			item3.Remove();
			flag = true;
		}
		if (flag)
		{
			// During a load with a summary the warning is collected; otherwise it is shown
			// directly over the main window.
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
	/// Converts old OPC UA list elements into the new element type with a serialized
	/// CommunicationInformation object. Subscriptions take precedence over variables: variables are
	/// converted only when no subscription data was produced, and an error is reported when both
	/// were present.
	/// </summary>
	private static string UpdateOpcUa(string json)
	{
		if (json == null)
		{
			return null;
		}
		JObject jObject = JsonConvert.DeserializeObject(json) as JObject;
		if (!(jObject["Data"]?["Elements"] is JArray jArray))
		{
			return jObject.ToString();
		}
		_ = new List<JObject>();
		foreach (JObject item in jArray)
		{
			string value = ((JToken)item).Value<string>("ElementTypeName");
			if (string.IsNullOrEmpty(value) || !value.Equals("OpcUAListElementInfo", StringComparison.InvariantCulture) || item.ContainsKey("MessageType"))
			{
				continue;
			}
			if (((JToken)item).Value<string>("Name") == null)
			{
				_ = string.Empty;
			}
			OpcUaMessageType messageType = (((JToken)item).Value<bool>("QueueSubscriptionColumns") ? OpcUaMessageType.Simple : OpcUaMessageType.Advanced);
			int value2 = ((JToken)item).Value<int>("QueueSize");
			item.GetValue("Endpoint", StringComparison.InvariantCulture);
			item.GetValue("Session", StringComparison.InvariantCulture);
			item.GetValue("ApplicationInstance", StringComparison.InvariantCulture);
			JToken jToken = item.GetValue("Columns", StringComparison.InvariantCulture);
			JToken jToken2 = item.GetValue("Value", StringComparison.InvariantCulture);
			if (messageType == OpcUaMessageType.Simple)
			{
				jToken.ToList();
				jToken2.ToList();
			}
			item.Value<string>("Save");
			string text = string.Empty;
			// The old Refreshed event script is taken out here and later rebuilt, prefixed to the
			// accumulated subscription scripts.
			if (item["Events"] is JArray jArray2)
			{
				foreach (JToken item2 in jArray2)
				{
					if (item2.Value<string>("Name").Equals("Refreshed", StringComparison.InvariantCulture))
					{
						text = item2.Value<string>("Script");
						item2.Remove();
						break;
					}
				}
			}
			string text2 = string.Empty;
			if (item["Subscriptions"] is JArray { HasValues: not false })
			{
				if (item["VariablesData"]?["Variables"] is JArray { HasValues: not false })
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
				OpcUaListElementSubscriptionInfo opcUaListElementSubscriptionInfo = (OpcUaListElementSubscriptionInfo)OpcUaListElementCommunicationInfoFactory.CreateFromCommunicationType(OpcUaCommunicationType.Subscription);
				// Only the first subscription's settings are carried over; the new model has a
				// single subscription.
				if (item["Subscriptions"].First()["Settings"] is JObject jObject2)
				{
					opcUaListElementSubscriptionInfo.KeepAliveCount = ((JToken)jObject2).Value<uint>("KeepAliveCount");
					opcUaListElementSubscriptionInfo.PublishingInterval = ((JToken)jObject2).Value<int>("PublishingInterval");
					opcUaListElementSubscriptionInfo.Priority = ((JToken)jObject2).Value<byte>("Priority");
					opcUaListElementSubscriptionInfo.LifetimeCount = ((JToken)jObject2).Value<uint>("LifetimeCount");
					opcUaListElementSubscriptionInfo.MaxNotificationsPerPublish = ((JToken)jObject2).Value<uint>("MaxNotificationsPerPublish");
				}
				string text3 = ResourcesHelper.GetValue("_General__AccumulatedScriptsOfAllPreviousSubscriptions_");
				int num = 1;
				foreach (JToken item3 in item["Subscriptions"])
				{
					// Item titles get a per-subscription prefix, e.g. Sub2_Temperature for the
					// second subscription.
					string text4 = $"Sub{num++}_";
					string text5 = item3.Value<string>("Script") ?? string.Empty;
					if (!string.IsNullOrEmpty(text5))
					{
						text3 = text3 + "\r\n\r\n" + text5;
					}
					_ = new JArray();
					_ = new JArray();
					if (item3["Items"] is JArray jArray3)
					{
						foreach (JToken item4 in jArray3)
						{
							NodeId nodeId = new NodeId(item4.Value<string>("Identifier"));
							if (!Enum.TryParse<NodeClass>(item4.Value<string>("Type") ?? "Variable", out var result))
							{
								result = NodeClass.Unspecified;
							}
							OpcUaListElementSubscriptionItemEventInfoCollection opcUaListElementSubscriptionItemEventInfoCollection = JsonHelper.DeserializeObject<OpcUaListElementSubscriptionItemEventInfoCollection>((item4["Events"] ?? ((object)new JArray())).ToString());
							string nodeIdString = nodeId.ToIdentifierString();
							string text6 = item4.Value<string>("ID");
							string text7 = text6.Split('/').Last();
							// A node already added from an earlier subscription is skipped, so the
							// first occurrence wins.
							if (!opcUaListElementSubscriptionInfo.ItemCollection.Any((OpcUaListElementCommunicationItemInfo i) => i.NodeIdentifier.Equals(nodeIdString, StringComparison.InvariantCulture)))
							{
								string title = text4 + text7;
								opcUaListElementSubscriptionInfo.ItemCollection.Add(new OpcUaListElementCommunicationItemInfo
								{
									DataType = OpcUaDataType.Undefined,
									NamespaceUri = item4.Value<string>("NamespaceUri") ?? string.Empty,
									NodeId = nodeId,
									NodeIdentifier = nodeIdString,
									NodeIdentifierType = nodeId.IdType,
									NodeClass = result,
									Title = title,
									Path = text6,
									Events = opcUaListElementSubscriptionItemEventInfoCollection
								});
							}
						}
					}
					if (item["Events"] is JArray jArray4)
					{
						string text8 = string.Empty;
						if (!string.IsNullOrEmpty(text))
						{
							text8 = text;
						}
						// Subscription scripts are appended only when at least one was non-empty,
						// detected by the accumulator still equalling its header text.
						if (!text3.Equals(ResourcesHelper.GetValue("_General__AccumulatedScriptsOfAllPreviousSubscriptions_"), StringComparison.InvariantCulture))
						{
							if (!string.IsNullOrEmpty(text8))
							{
								text8 += "\r\n\r\n";
							}
							text8 += text3;
						}
						bool flag = false;
						foreach (JToken item5 in jArray4)
						{
							if (item5.Value<string>("Name").Equals("Refreshed", StringComparison.InvariantCulture))
							{
								item5["Script"] = text8;
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							JObject item6 = new JObject
							{
								{ "Name", "Refreshed" },
								{ "Script", text8 }
							};
							jArray4.Add(item6);
						}
					}
					text2 = JsonHelper.SerializeModel(opcUaListElementSubscriptionInfo);
				}
			}
			if (messageType == OpcUaMessageType.Advanced && item["VariablesData"] is JObject jObject3 && jObject3["Variables"] is JArray jArray5 && jArray5.HasValues && string.IsNullOrEmpty(text2))
			{
				OpcUaListElementVariablesInfo opcUaListElementVariablesInfo = (OpcUaListElementVariablesInfo)OpcUaListElementCommunicationInfoFactory.CreateFromCommunicationType(OpcUaCommunicationType.Variables);
				int value3 = jObject3.Value<int>("UpdateInterval");
				jObject3.Value<string>("Script");
				if (jObject3.Value<bool>("RunScriptOnlyWhenDataChanged"))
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
				opcUaListElementVariablesInfo.ReloadInterval = value3;
				foreach (JToken item7 in jArray5)
				{
					// An identifier that fails to parse is reported and that variable is skipped;
					// the rest still convert.
					try
					{
						string value4 = item7.Value<string>("NamespaceUri");
						NodeId nodeId2 = new NodeId(item7.Value<string>("Identifier"));
						string value5 = item7.Value<string>("ID");
						opcUaListElementVariablesInfo.ItemCollection.Add(new OpcUaListElementCommunicationItemInfo
						{
							NodeClass = NodeClass.Variable,
							NodeIdentifier = nodeId2.ToIdentifierString(),
							NodeIdentifierType = nodeId2.IdType,
							DataType = OpcUaDataType.Undefined,
							NamespaceUri = value4,
							Path = value5
						});
					}
					catch (Exception)
					{
						if (LoadingSummary.Current != null)
						{
							LoadingSummary.Current.AddError(ResourcesHelper.GetValue("PackageLoadingExitPoints_CouldNotParseIdentifier_0_OfOPCUAVariable_1_", item7.Value<string>("Identifier") ?? string.Empty, item7.Value<string>("Name") ?? string.Empty));
						}
						else
						{
							MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("PackageLoadingExitPoints_CouldNotParseIdentifier_0_OfOPCUAVariable_1_", item7.Value<string>("Identifier") ?? string.Empty, item7.Value<string>("Name") ?? string.Empty));
						}
					}
				}
				item.Remove("QueueSubscriptionColumns");
				item.Remove("VariablesData");
				text2 = JsonHelper.SerializeModel(opcUaListElementVariablesInfo);
			}
			if (item["Methods"] is JArray { HasValues: not false })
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
			if (string.IsNullOrEmpty(text2))
			{
				text2 = "{}";
			}
			item.Add("CommunicationInformation", JToken.Parse(text2));
			item.Remove("ElementTypeName");
			item.Add("ElementTypeName", "OpcUaListElementInfo");
		}
		return jObject.ToString();
	}

	/// <summary>
	/// Imports certificate files from the package's old OPC UA store folders into the matching
	/// stores, then deletes the old folder. Failure to delete is ignored so loading continues.
	/// </summary>
	public static void UpdateOpcUaCertificateFolder(string tempPackageFolderPath)
	{
		CertificateType certType = CertificateType.OPCUA;
		Dictionary<string, StoreName> dictionary = new Dictionary<string, StoreName>();
		dictionary.Add("MY", StoreName.My);
		dictionary.Add("Trusted", StoreName.TrustedPeople);
		dictionary.Add("Rejected", StoreName.Disallowed);
		string[] array = new string[2] { "private", "certs" };
		foreach (KeyValuePair<string, StoreName> item in dictionary)
		{
			string[] array2 = array;
			foreach (string subPath in array2)
			{
				if (!Directory.Exists($"{tempPackageFolderPath}/System/OPCUA/CertificateStores/{item.Key}/{subPath}"))
				{
					continue;
				}
				DirectoryInfo directoryInfo = new DirectoryInfo($"{tempPackageFolderPath}/System/OPCUA/CertificateStores/{item.Key}/{subPath}");
				foreach (FileInfo file in directoryInfo.GetFiles())
				{
					X509CertificateHelper.AddCertificate(certType, item.Value, tempPackageFolderPath, file.FullName, string.Empty);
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
	/// Wraps a string-valued script property into an object with a Script field, only for the given
	/// step type; non-string values are left untouched, so repeated runs do not double-wrap.
	/// </summary>
	private static void UpdateQueryListAppliedStep(string currentAppliedStepTypeName, string appliedStepTypeName, JToken appliedStep, string propertyName)
	{
		if (!(currentAppliedStepTypeName == appliedStepTypeName))
		{
			return;
		}
		string value = string.Empty;
		JToken jToken = appliedStep[propertyName];
		if (jToken != null && jToken.Type == JTokenType.String)
		{
			value = jToken.Value<string>() ?? string.Empty;
			JObject item = new JObject
			{
				["Script"] = value
			};
			appliedStep[propertyName] = item;
		}
	}

	private static string ReplaceDataflowOldSimpleScriptStructure(JObject jsonObject)
	{
		foreach (JToken element in jsonObject["Data"]["Elements"])
		{
			JToken jToken = element["AppliedSteps"];
			if (jToken == null)
			{
				continue;
			}
			int num = jToken.Count();
			for (int i = 0; i < num; i++)
			{
				JToken jToken2 = jToken[i];
				string text = jToken2["AppliedStepTypeName"].Value<string>() ?? string.Empty;
				UpdateQueryListAppliedStep(text, "QueryListElementAppliedStepAddColumnInfo", jToken2, "ColumnCreationCode");
				UpdateQueryListAppliedStep(text, "QueryListElementAppliedStepFilterInfo", jToken2, "RowFilterCode");
				UpdateQueryListAppliedStep(text, "QueryListElementAppliedStepUpdateColumnInfo", jToken2, "ColumnUpdateCode");
			}
		}
		return jsonObject.ToString();
	}

	private static string UpdateIgnoreTime(string json)
	{
		// The old time-column flag is renamed and the element flag dropped; ".?" permits zero or
		// one character after the colon, so only compact or single-space output matches.
		json = Regex.Replace(json, "\"IgnoreTimeColumns\":.?(true|false)", "\"IgnoreTime\": $1");
		json = Regex.Replace(json, "\"IgnoreTimeElements\":.?(true|false),", "");
		return json;
	}
}
