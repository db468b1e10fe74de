/*
 * Holds the top level of a forest of topic tree nodes and is the entry point for adding list
 * element subscriptions, finding nodes and querying matches. Add attaches a list element to the
 * existing node with the same filter and QoS level. Otherwise it builds a new node and inserts it
 * under the first top-level node that covers it, or adds it as a new top-level node.
 * GetCurrentSubscriptions reads only the top-level nodes, since each deeper filter is covered by
 * one of them.
 */
using MQTTnet.Protocol;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;

namespace Obdenix.Designer.Core.DataClients.MQTT
{
	internal class MqttConnectionTopicTreeRoot
	{
		public List<MqttConnectionTopicTree> this[string key] => FindInTree(key);

		public List<MqttConnectionTopicTree> FirstNodes { get; }

		public MqttConnectionTopicTreeRoot()
		{
			FirstNodes = new List<MqttConnectionTopicTree>();
		}

		public bool Contains(string key) => this[key].Count > 0;

		/// <summary>
		/// Tries each QoS level of the enum against every top-level node, so a filter present at
		/// several levels yields a node for each of them.
		/// </summary>
		public List<MqttConnectionTopicTree> FindInTree(string topicFilter)
		{
			var result = new List<MqttConnectionTopicTree>();
			foreach (var value in Enum.GetValues(typeof(MqttQualityOfServiceLevel)))
			{
				foreach (var child in FirstNodes)
				{
					var partialResult = child.FindInSubtree(topicFilter, (MqttQualityOfServiceLevel)value);
					if (partialResult != null)
					{
						result.Add(partialResult);
					}
				}
			}
			return result;
		}

		public MqttConnectionTopicTree FindInTree(string topicFilter, MqttQualityOfServiceLevel qos)
		{
			foreach (var child in FirstNodes)
			{
				var result = child.FindInSubtree(topicFilter, qos);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null both for a top-level node and for one not in the tree.
		/// </summary>
		private MqttConnectionTopicTree FindParent(MqttConnectionTopicTree child)
		{
			if (FirstNodes.Contains(child))
			{
				return null;
			}
			else
			{
				foreach (var node in FirstNodes)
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

		public Dictionary<string, MqttQualityOfServiceLevel> GetCurrentSubscriptions()
		{
			var subscriptions = new Dictionary<string, MqttQualityOfServiceLevel>();
			foreach (var child in FirstNodes)
			{
				// The same filter at two QoS levels is one subscription at the higher level.
				if (!subscriptions.TryGetValue(child.TopicFilter, out var existingQos) || child.QoSLevel > existingQos)
				{
					subscriptions[child.TopicFilter] = child.QoSLevel;
				}
			}
			return subscriptions;
		}

		/// <summary>
		/// Each top-level node applies the topic and optional qos itself, so the result is empty
		/// when nothing matches.
		/// </summary>
		public Dictionary<MqttListElementInfo, List<MqttListElementSubscriptionTopicInfo>> GetAffectedListElements(string topic, MqttQualityOfServiceLevel? qos = null)
		{
			var elements = new Dictionary<MqttListElementInfo, List<MqttListElementSubscriptionTopicInfo>>();
			foreach (var child in FirstNodes)
			{
				child.GetAffectedListElements(topic,qos, ref elements);
			}

			return elements;
		}

		public void Add(MqttListElementInfo listElement)
		{
			foreach (var subscription in listElement.Subscriptions)
			{
				Add(listElement, subscription);
			}
		}

		/// <summary>
		/// An existing node with the same filter and level only gains the list element, once;
		/// otherwise a new node is built and placed in the tree.
		/// </summary>
		public void Add(MqttListElementInfo listElement, MqttListElementSubscriptionTopicInfo subscription)
		{
			var topic = subscription.TopicFilter;
			var hit = FindInTree(topic, subscription.QosLevel);
			if (hit != null)
			{
				if (!hit.ListElements.Contains(listElement))
				{
					hit.ListElements.Add(listElement);
				}
			}
			else
			{
				var node = new MqttConnectionTopicTree(topic, subscription.QosLevel);
				node.ListElements.Add(listElement);

				MqttConnectionTopicTree result = null;
				MqttConnectionTopicTree insertParent = null;
				// The first top-level node whose Insert returns non-null now holds the new node
				// somewhere in its subtree.
				foreach (var child in FirstNodes)
				{
					result = child.Insert(node);
					if (result != null)
					{
						insertParent = child;
						break;
					}
				}

				if (result == null)
				{
					var potentionalChildren = new List<MqttConnectionTopicTree>();
					foreach (var child in FirstNodes)
					{
						// There is no covering node, so the new node becomes top-level and takes
						// in every existing top-level node that it covers.
						if (node.Compare(child) == 1)
						{
							potentionalChildren.Add(child);
						}
					}

					foreach (var potentionalChild in potentionalChildren)
					{
						FirstNodes.Remove(potentionalChild);
						node.ChildNodes.Add(potentionalChild);
					}

					FirstNodes.Add(node);
				}
				else
				{
					if (result != insertParent)
					{
						//parent changed. Move hit to new child element
						FirstNodes.Remove(insertParent);
						FirstNodes.Add(result);
					}
				}
			}
		}

		/// <summary>
		/// Drops all nodes, so GetCurrentSubscriptions returns an empty dictionary afterwards.
		/// </summary>
		public void Clear()
		{
			FirstNodes.Clear();
		}
	}
}
