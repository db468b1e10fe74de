/*
 * Turns MQTT messages into list rows in one of three layouts chosen by MessageType. In Simple mode
 * there is one row with a cell per subscription title. In Dynamic mode there is one
 * Timestamp/Title/Message row per subscription. In Advanced mode there is a newest-first queue
 * capped at QueueSize. SetupOverrideAsync builds placeholder rows with InitializeData and
 * registers the subscriptions with the shared MqttConnection. The UpdateItems methods then write
 * incoming messages into Items and raise Update with the touched titles. Subscriptions can be
 * added or removed at runtime outside Simple mode. The _initialized flag keeps IsEnabled changes
 * from reaching the connection before setup has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml.Linq;
using MQTTnet;
using MQTTnet.Protocol;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Core.DataClients.MQTT;

namespace Obdenix.Runtime
{
	/// <summary>
	/// Provides data from a MQTT message bus.
	/// </summary>
	public class MqttListElement : ConnectionListElement
	{
		/// <summary>
		/// Stays false through construction and XML loading, so IsEnabled values set while loading
		/// do not subscribe or unsubscribe. It is set to true at the end of setup, even when
		/// subscribing failed.
		/// </summary>
		private bool _initialized;
		private int _queueSize;
		private MqttListElementSubscriptionTopicCollection _subscriptions;
		private MqttMessageType _messageType;
		private bool _isEnabled;

		public int QueueSize
		{
			get => _queueSize;
			set => SetProperty(value, ref _queueSize);
		}

		public MqttMessageType MessageType
		{
			get => _messageType;
			set => SetProperty(value, ref _messageType);
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				// Receives the old value before SetProperty overwrites it, so the direction of the
				// change can be compared.
				EnabledChangedAsync(_isEnabled, value);
				SetProperty(value, ref _isEnabled);
			}
		}

		public MqttListElementSubscriptionTopicCollection Subscriptions
		{
			get => _subscriptions;
			set => SetProperty(value, ref _subscriptions);
		}

		public new MqttConnection Connection => (MqttConnection)base.Connection;

		public MqttListElement()
		{
			RefreshedEventArgName = "e";
			_initialized = false;
		}

		/// <summary>
		/// Runs in this order: base setup, placeholder rows, then subscription. Connection failures
		/// are logged rather than thrown, so setup still completes.
		/// </summary>
		protected override async Task SetupOverrideAsync()
		{
			// Call base class
			await base.SetupOverrideAsync().ConfigureAwait(false);
			
			// Initialize and add subscription if enabled
			try
			{
				InitializeData();
				if (IsEnabled)
				{
					await Connection.AddSubscriptionsForListElementAsync(this).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				Log.Error($"Could not connect to MQTT server {Connection?.Server ?? "Server: -"}\r\n\r\n{e.Message}");
			}
			
			_initialized = true;
		}

		protected override async Task CleanupOverrideAsync()
		{
			await base.CleanupOverrideAsync().ConfigureAwait(false);
		}
		
		/// <summary>
		/// Only a real transition acts: false to true subscribes and true to false unsubscribes.
		/// Setting the same value again does nothing.
		/// </summary>
		private async Task EnabledChangedAsync(bool currentValue, bool newValue)
		{
			try
			{
				if (!_initialized) return;

				if (newValue == true && currentValue == false)
				{
					// add
					await Connection.AddSubscriptionsForListElementAsync(this).ConfigureAwait(false);
				}
				else if (newValue == false && currentValue == true)
				{
					// remove
					await Connection.RemoveSubscriptionsForListElementAsync(this).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}
		
		/// <summary>
		/// Applies each affected subscription's datapath to the message and writes the result into
		/// the single row, in the cell named by that subscription's title. For example, when
		/// subscriptions "Temp" and "Hum" match one message, the first pass creates the row with
		/// only Temp filled. The second pass finds Items.Count at 1 and updates the Hum cell of
		/// that row.
		/// </summary>
		public void UpdateItemsSimple(string resultMessage,
			string topic,
			List<MqttListElementSubscriptionTopic> affectedSubscriptions)
		{
			var newElements = new List<string>();

			foreach (var s in affectedSubscriptions)
			{
				try
				{
					var result = MqttClientConnection.CleanAndApplyDatapathToMessage(s.Datapath, resultMessage);
					
					// add new row if none exists
					if (Items.Count == 0)
					{
						var newOe = new ObjectElement { Name = "MqttSimpleRow" };

						// set all properties to empty string
						foreach (var column in Columns)
						{
							// set property only if title equals
							var propValue = string.Empty;
							// Every other column gets an empty string, so the row has its full set
							// of cells from the start.
							if (column.Name.Equals(s.Title, StringComparison.InvariantCulture))
							{
								propValue = result ?? string.Empty;
							}

							newOe.Add(column.CreateProperty(propValue));
						}

						newElements.Add(s.Title);

						// add to items
						Items.AddOrUpdate(newOe);
					}
					else
					{
						// update values
						var firstItem = Items.First();
						if (firstItem != null)
						{
							var dataElement = firstItem.GetDataElement(s.Title);
							// Warns only when the datapath yields nothing while the cell already
							// held a value. The null is still written below.
							if (result == null && dataElement.Value != null)
							{
								Log.Warning($"Could not get value for datapath {s.Datapath} ({s.Title}).");
							}

							dataElement.SetValue(result);
							newElements.Add(s.Title);
							Items.AddOrUpdate(firstItem);
						}
						else
						{
							Log.Error($"Could not update data for Mqtt datasource: {Name}");
						}
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}

			// The event carries only the titles actually written; a subscription that threw is
			// left out.
			var pcea = new MqttPropertyChangedEventArgs(Name, newElements.ToArray(), topic, resultMessage);

			// trigger changed change for runtime
			Update(pcea);
		}

			/// <summary>
			/// Finds each subscription's row by an exact, case-sensitive match on its Title cell.
			/// It then stamps the Timestamp and Message cells and raises a single Update for all
			/// the titles that matched.
			/// </summary>
			public void UpdateItemsDynamic(string resultMessage,
				string topic,
				List<MqttListElementSubscriptionTopic> subscriptions,
				string timestamp)
			{
				var newElements = new List<string>();

				foreach (var s in subscriptions)
				{
					// find matching list element
					ObjectElement oe = null;
					foreach (var item in Items)
					{
						if (item.GetDataElement("Title").Value.Equals(s.Title))
						{
							oe = item;
							break;
						}
					}

					// apply datapath
					var result = MqttClientConnection.CleanAndApplyDatapathToMessage(s.Datapath, resultMessage);

					if (oe != null)
					{
						newElements.Add(s.Title);

						var timestampSe = oe.GetDataElement("Timestamp");
						timestampSe?.SetValue(timestamp);

						var messageSe = oe.GetDataElement("Message");
						messageSe?.SetValue(result);

						Items.AddOrUpdate(oe);
					}
					else
					{
						Log.Warning($"{Name}: no matching row found for '{s.Title}' ({s.TopicFilter}).");
					}
				}

				var pcea = new MqttPropertyChangedEventArgs(Name, newElements.ToArray(), topic, resultMessage);

				// always trigger change event for every changed topic
				Update(pcea);
			}

			/// <summary>
			/// Builds a row from the raw message without applying any datapath. The insert-and-trim
			/// step runs through DispatcherHelper.Run.
			/// </summary>
			public void UpdateItemsAdvanced(string resultMessage, string topic, string timestamp)
			{
				var newElements = new List<string>();
				var pcea = new MqttPropertyChangedEventArgs(Name, newElements.ToArray(), topic, resultMessage);
				var oe = new ObjectElement();

				oe.Add(Columns["Timestamp"].CreateProperty(timestamp));
				oe.Add(Columns["Topic"].CreateProperty(topic));
				oe.Add(Columns["Message"].CreateProperty(resultMessage));

				// update now
				DispatcherHelper.Run(() =>
				{
					// add new row
					Items.Insert(0, oe);
					
					// remove last if queue size exceeded
					if (Items.Count > QueueSize)
					{
						Items.RemoveAt(Items.Count - 1);
					}
				});
				
				// always trigger change event for every changed topic
				{Update(pcea);}
			}

			/// <summary>
			/// Seeds Items so the row count matches the mode before any message arrives. Simple
			/// gets one row, Dynamic gets a row titled per subscription, and Advanced gets
			/// QueueSize rows.
			/// </summary>
			private void InitializeData()
			{
				// create empty ObjectElement with all columns
				var emptyOe = new ObjectElement();
				foreach (var column in this.Columns)
				{
					emptyOe.Add(new StringElement { Name = column.Name, Value = string.Empty });
				}

				// add initial rows depending on message type
				switch (MessageType)
				{
					case MqttMessageType.Simple:
						// always only 1 element
						Items.Add(emptyOe);
						break;
					case MqttMessageType.Dynamic:
						// add element for every subscription
						foreach (var subscription in Subscriptions)
						{
							var oe = new ObjectElement();
							oe.Add(Columns["Timestamp"].CreateProperty(string.Empty));
							oe.Add(Columns["Title"].CreateProperty(subscription.Title));
							oe.Add(Columns["Message"].CreateProperty(string.Empty));

							Items.Add(oe);
						}
						break;
					case MqttMessageType.Advanced:
						// add queue size elements
						for (var i = 0; i < QueueSize; i++)
						{
							Items.Add(emptyOe);
						}
						break;
				}
			}

			/// <summary>
			/// Rejected in Simple mode and when the title already exists, compared
			/// case-insensitively. Dynamic mode also gets a new row and an Update. Advanced mode
			/// needs no row, because its rows come from messages.
			/// </summary>
			public async Task<bool> AddDynamicSubscriptionAsync(string topicFilter, string title, 
				MqttQualityOfServiceLevel qosLevel = MqttQualityOfServiceLevel.ExactlyOnce, string datapath = null)
			{
				if(MessageType == MqttMessageType.Simple)
				{
					Log.Error("Cannot subscribe dynamically if the message type 'simple' is used.");
					return false;
				}

				if(string.IsNullOrEmpty(topicFilter))
				{
					Log.Error("Mqtt 'subscribe' topicFilter cannot be empty.");
				}

				if (string.IsNullOrEmpty(title))
				{
					Log.Error("Mqtt 'subscribe' title cannot be empty.");
				}

				if (Subscriptions.Any(s => s.Title.Equals(title, StringComparison.InvariantCultureIgnoreCase)))
				{
					Log.Error($"A subscription with the title '{title}' is already defined for '{Name}'.");
					return false;
				}

				// create subscription && add to element
				var subscription =
					new MqttListElementSubscriptionTopic
					{
						TopicFilter = topicFilter,
						QosLevel = qosLevel,
						Title = title,
						Datapath = datapath ?? string.Empty
					};

				Subscriptions.Add(subscription);

				if (MessageType == MqttMessageType.Dynamic)
				{
					// create row for the new subscription
					var oe = new ObjectElement();
					oe.Add(Columns["Timestamp"].CreateProperty(string.Empty));
					oe.Add(Columns["Title"].CreateProperty(title));
					oe.Add(Columns["Message"].CreateProperty(string.Empty));

					// create pcea
					var newElements = new List<string>() {title};
					var pcea = new MqttPropertyChangedEventArgs(Name, newElements.ToArray(),
						topicFilter, string.Empty);
					
					// add element
					Items.Add(oe);

					// update runtime
					Update(pcea);
				}

				// subscribe on connection
				// only connect if connection exists
				// add subscription to runtime MQTT client (don't close the connection if it's created by another List Element)
				try
				{
					// The subscription is sent to the client only if one exists. Otherwise it
					// lives only in Subscriptions until the connection subscribes the element.
					if (Connection?.MqttClient != null)
					{
						await Connection.MqttClient.AddSubscriptionToListElementAsync(this, subscription)
							.ConfigureAwait(false);
					}
				}
				catch (Exception e)
				{
					Log.Error($"Could not add subscription for '{topicFilter}' to '{Name}'.", e);
					return false;
				}

				return true;
			}

			/// <summary>
			/// Mirrors AddDynamicSubscriptionAsync. It finds the subscription by case-insensitive
			/// title, drops it and, in Dynamic mode, drops its row. Update is raised only if that
			/// row was found.
			/// </summary>
			public async Task<bool> RemoveDynamicSubscriptionAsync(string title)
			{
				if(MessageType == MqttMessageType.Simple)
				{
					Log.Error("Cannot unsubscribe dynamically if the message type 'simple' is used.");
					return false;
				}

				if (string.IsNullOrEmpty(title))
				{
					Log.Error("Mqtt 'unsubscribe' title cannot be empty.");
				}

				var subscription = Subscriptions.FirstOrDefault(s => s.Title.Equals(title, StringComparison.InvariantCultureIgnoreCase));
				if (subscription == null)
				{
					Log.Error($"A subscription with the title '{title}' could not be found for '{Name}'.");
					return false;
				}
				Subscriptions.Remove(subscription);

				if (MessageType == MqttMessageType.Dynamic)
				{
					ObjectElement oe = null;
					foreach (var item in Items)
					{
						if (item.GetDataElement("Title").Value.Equals(title))
						{
							oe = item;
							break;
						}
					}

					if (oe != null)
					{
						Items.Remove(oe);

						var newElements = new List<string> {title};
						var pcea = new MqttPropertyChangedEventArgs(Name, newElements.ToArray(),
							subscription.TopicFilter, string.Empty);

						// update runtime
						Update(pcea);
					}
				}

				// unsubscribe on connection
				// only disconnect if connection exists
				// remove subscription from MQTT client (don't close the client if it's created by another List Element)
				try
				{
					if (Connection?.MqttClient != null)
					{
						await Connection.MqttClient.RemoveSubscriptionForListElementAsync(this, subscription);
					}
				}
				catch (Exception)
				{
					Log.Error($"Could not remove subscription '{title}' from '{Name}'.");
					return false;
				}

				return true;
			}

			public override void LoadDataFromXml(XElement element)
			{
				// load element (base) properties
				base.LoadDataFromXml(element);

				// load mqtt list element specific properties
				foreach (var elem in element.Elements())
				{
					// load queue size
					if (elem.Name.LocalName.Equals(nameof(QueueSize), StringComparison.InvariantCulture))
					{
						// Falls back to a queue size of 15 when the text cannot be read.
						QueueSize = (elem?.Value ?? string.Empty).AsInteger(15);
					}
					// load subscriptions
					else if (elem.Name.LocalName.Equals(nameof(Subscriptions), StringComparison.InvariantCulture))
					{
						Subscriptions = MqttListElementSubscriptionTopicCollection.FromXml(elem);
					}
					// load message type
					else if (elem.Name.LocalName.Equals(nameof(MessageType), StringComparison.InvariantCulture))
					{
						// Enum.Parse throws on a name that is not an MqttMessageType member.
						MessageType = (MqttMessageType)Enum.Parse(typeof(MqttMessageType), elem?.Value ?? MqttMessageType.Advanced.ToString());
					}
					// load IsEnabled flag
					else if (elem.Name.LocalName.Equals(nameof(IsEnabled), StringComparison.InvariantCultureIgnoreCase))
					{
						// Unlike the other settings, this element name is matched
						// case-insensitively. Unreadable text means enabled.
						IsEnabled = (elem?.Value ?? string.Empty).AsBoolean((true));
					}
				}
			}

			// static 'constructor' from xml
			public new static MqttListElement FromXml(XElement element) => 
				FromXml<MqttListElement>(new MqttListElement(), element, "MqttList");

			/// <summary>
			/// Forwards to the shared connection without checking it. A missing connection throws
			/// NullReferenceException.
			/// </summary>
			public async Task<MqttClientPublishResult> PublishAsync(string topic, string message, bool retainFlag)
			{
				return await this.Connection.PublishAsync(topic, message, retainFlag).ConfigureAwait(false);
			}
	}
}
