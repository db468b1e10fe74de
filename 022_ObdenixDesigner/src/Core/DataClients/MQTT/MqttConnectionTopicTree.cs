/*
 * Keeps MQTT topic filters in a tree where each node's filter covers the filters below it, so
 * "a/+" sits above "a/b". Insert walks down through covering nodes; where no child fits, it hangs
 * the new node under the current one and pulls in the siblings the new filter covers. Compare
 * decides coverage level by level, with "+" matching one level and a trailing "#" matching the
 * rest. Nodes at different QoS levels count as unrelated, so Insert builds single-level subtrees.
 * GetAffectedListElements uses the same test to collect the list elements whose filters match a
 * received topic.
 */
using MQTTnet.Protocol;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;

namespace Obdenix.Designer.Core.DataClients.MQTT
{
	internal class MqttConnectionTopicTree
	{
		public MqttConnectionTopicTree this[string key] => FindInSubtree(key);

		public string TopicFilter { get; }

		public MqttQualityOfServiceLevel QoSLevel { get; }

		public List<MqttListElementInfo> ListElements { get; }

		public List<MqttConnectionTopicTree> ChildNodes { get; }

		public MqttConnectionTopicTree(string topicFilter, MqttQualityOfServiceLevel qosLevel)
		{
			ListElements = new List<MqttListElementInfo>();

			// Filters are stored trimmed, and lookups trim their input too, so surrounding
			// whitespace never makes two filters differ.
			TopicFilter = topicFilter.Trim();
			ChildNodes = new List<MqttConnectionTopicTree>();
			QoSLevel = qosLevel;
		}

		public bool Contains(string key) => this[key] != null;

		/// <summary>
		/// Depth-first search that returns the first node in pre-order whose filter equals the
		/// topic and, when qos is given, whose level equals it; otherwise null.
		/// </summary>
		public MqttConnectionTopicTree FindInSubtree(string topic, MqttQualityOfServiceLevel? qos = null)
		{
			topic = topic.Trim();
			if (TopicFilter.Equals(topic, StringComparison.InvariantCulture) && (qos == null || qos.Equals(QoSLevel)))
			{
				return this;
			}

			foreach (var child in ChildNodes)
			{
				var result = child.FindInSubtree(topic, qos);
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		public MqttConnectionTopicTree FindParentInSubtree(MqttConnectionTopicTree child)
		{
			if (ChildNodes.Contains(child))
			{
				return this;
			}
			else
			{
				foreach (var node in ChildNodes)
				{
					var result = node.FindParentInSubtree(child);
					if (result != null)
					{
						return result;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when this node does not cover the new one, otherwise the node that became
		/// its direct parent; callers try siblings in turn until one returns non-null.
		/// </summary>
		public MqttConnectionTopicTree Insert(MqttConnectionTopicTree node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			var compareResult = Compare(node);
			if (compareResult == 0)
			{
				throw new ArgumentException($"Mqtt topic filter {node.TopicFilter} is already part of the connection topic tree.");
			}
			else if (compareResult == 1)
			{
				MqttConnectionTopicTree potenzialContainer = null;

				// The first child that covers the node takes it deeper; a duplicate found further
				// down throws from that child's Insert.
				foreach (var child in ChildNodes)
				{
					potenzialContainer = child.Insert(node);
					if (potenzialContainer != null)
					{
						break;
					}
				}

				if (potenzialContainer == null)
				{
					// Every covered child moves below the new node.
					var potentionalChildren = new List<MqttConnectionTopicTree>();
					foreach (var child in ChildNodes)
					{
						// Example: inserting "a/#" below "#" moves existing children "a/b" and "a"
						// under the new node, since "a/#" covers both.
						var resultOtherChild = node.Compare(child);
						if (resultOtherChild == 0)
						{
							throw new ArgumentException($"Mqtt topic filter {node.TopicFilter} is already part of the connection topic tree.");
						}
						else if (resultOtherChild == 1)
						{
							potentionalChildren.Add(child);
						}
					}

					foreach (var potentionalChild in potentionalChildren)
					{
						ChildNodes.Remove(potentionalChild);
						node.ChildNodes.Add(potentionalChild);
					}

					ChildNodes.Add(node);
					return this;
				}
				else
				{
					return potenzialContainer;
				}
			}
			else if (compareResult == -1)
			{
				return null;
			}
			else
			{
				throw new NotImplementedException($"No insert action for comparison result {compareResult} implemented in MqttConnectionTopicTree");
			}
		}

		/// <summary>
		/// A QoS mismatch returns -1 before any topic check, so nodes at different levels never
		/// nest.
		/// </summary>
		public int Compare(MqttConnectionTopicTree node, MqttQualityOfServiceLevel? qos = null)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			else if (node.QoSLevel != QoSLevel)
			{
				return -1;
			}
			else
			{
				return Compare(node.TopicFilter.Trim(), qos);
			}
		}

		/// <summary>
		/// Compares the current tree node (the topic filter it represents) to a given topic filter.
		/// </summary>
		/// <param name="nodeFilter">Trimmed topic filter/topic</param>
		/// <param name="qos">Optional quality of service level that must match this node's level.</param>
		/// <returns>0 if the current filter equals the condition's filter.<br/>
		/// 1 if this node's filter encompasses (includes) the condition.<br/>
		/// -1 otherwise.</returns>
		private int Compare(string nodeFilter, MqttQualityOfServiceLevel? qos = null)
		{
			
			if (qos != null && !QoSLevel.Equals(qos))
			{
				return -1;
			}

			var condition = TopicFilter.Trim();
			if (condition.Equals(nodeFilter, StringComparison.InvariantCulture))
			{
				return 0;
			}
			else if (!condition.Contains('+') && !condition.EndsWith("#", StringComparison.InvariantCulture))
			{
				return -1;
			}

			var knownArray = nodeFilter.Split('/');
			var conditionArray = condition.Split('/');

			// The candidate has fewer levels than this filter, so it cannot match: "a/+/c" does
			// not cover "a/b". A trailing "#" also matches its parent level: "a/#" covers "a".
			if (knownArray.Length < conditionArray.Length &&
				!(knownArray.Length == conditionArray.Length - 1 && conditionArray[conditionArray.Length - 1].Equals("#", StringComparison.InvariantCulture)))
			{
				return -1;
			}


			for (int i = 0; i < conditionArray.Length; i++)
			{
				// A "#" level covers this level and everything after it: "a/#" against "a/b/c"
				// returns 1 at the second level.
				if (conditionArray[i].Equals("#", StringComparison.InvariantCulture))
				{
					return 1;
				}
				// Indexing knownArray is in range: the length check above leaves it shorter only
				// when the last level is "#", which returns before it is read.
				if (conditionArray[i].Equals(knownArray[i], StringComparison.InvariantCulture) || conditionArray[i].Equals("+", StringComparison.InvariantCulture))
				{
					// Each level matched, up to and including the last one: "a/+" covers "a/b" but
					// not "a/b/c", because the candidate must have exactly as many levels as this
					// filter has.
					if (i == conditionArray.Length - 1)
					{
						return knownArray.Length == conditionArray.Length ? 1 : -1;
					}
				}
				else
				{
					return -1;
				}
			}

			throw new NotImplementedException($"MqttConnectionTopicTree Compare-Method reached end without without result.");
		}

		/// <summary>
		/// On a match, records each list element's subscriptions for this node's filter, skipping
		/// duplicates. It descends only when this filter is a wildcard covering the topic; an exact
		/// match stops here. A qos that differs from this node's level excludes the node and its
		/// subtree.
		/// </summary>
		public void GetAffectedListElements(string topic, MqttQualityOfServiceLevel? qos, ref Dictionary<MqttListElementInfo, List<MqttListElementSubscriptionTopicInfo>> elements)
		{
			var compareResult = Compare(topic, qos);
			if (compareResult == 0 || compareResult == 1)
			{
				foreach (var listElement in ListElements)
				{ 
					foreach (var subscription in listElement.Subscriptions.GetSubscriptionsByTopic(TopicFilter))
					{
						if (elements.ContainsKey(listElement))
						{
							var subscriptions = elements[listElement];
							if (!subscriptions.Contains(subscription))
							{
								subscriptions.Add(subscription);
							}
						}
						else
						{
							elements.Add(listElement, new List<MqttListElementSubscriptionTopicInfo>() { subscription });
						}
					}
				}
				if (compareResult == 1)
				{
					foreach (var child in ChildNodes)
					{
						child.GetAffectedListElements(topic, qos, ref elements);
					}
				}
			}
		}
	}
}
