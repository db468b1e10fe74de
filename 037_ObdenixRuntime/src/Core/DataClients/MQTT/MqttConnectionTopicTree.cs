using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime.Core.DataClients.MQTT
{
	/// <summary>
	/// Represents a node in the MQTT subscription topic tree.
	/// This allows us to quickly find the list elements containing a certain subscription topic when receiving a new topic.
	/// </summary>
	public class MqttConnectionTopicTree
    {
        /// <summary>
        /// Retrieves the node from the tree that matches the specified key/topic filter.
        /// </summary>
        /// <param name="key">The topic filter to search for.</param>
        /// <returns>The <see cref="MqttConnectionTopicTree"/> instance corresponding to the topic filter if found; otherwise, <c>null</c>.</returns>
        public MqttConnectionTopicTree this[string key]
        {
            get { return FindInSubtree(key); }
        }


        /// <summary>
        /// The topic filter represented by this node.
        /// </summary>
        public string TopicFilter { get; }

        /// <summary>
        /// The quality of service value for the subscription represented by this node.
        /// </summary>
        public MQTTnet.Protocol.MqttQualityOfServiceLevel QoSLevel { get; }

        /// <summary>
        /// Direct child concern list references in an MQTT data client concern list.
        /// </summary>
        public List<MqttListElement> ListElements { get; }

        /// <summary>
        /// Subscription topic trees branching below the topic of this node.
        /// </summary>
        public List<MqttConnectionTopicTree> ChildNodes { get; }

	    /// <summary>
	    /// Create a new instance of <see cref="MqttConnectionTopicTree"/>.
	    /// </summary>
	    /// <param name="topicFilter">The topic filter (subscription) represented by this node.</param>
	    /// <param name="qosLevel">The quality of service value of this subscription (topic filter).</param>
	    public MqttConnectionTopicTree(string topicFilter, MQTTnet.Protocol.MqttQualityOfServiceLevel qosLevel)
        {
            ListElements = new List<MqttListElement>();
            TopicFilter = topicFilter.Trim();
            ChildNodes = new List<MqttConnectionTopicTree>();
            QoSLevel = qosLevel;
        }

        /// <summary>
        /// Determines if this node's subtree (or this node itself) contains the specified topic.
        /// </summary>
        /// <param name="key">The topic to search for.</param>
        /// <returns>A value indicating if the topic is contained by the tree.</returns>
        public bool Contains(string key)
        {
            return this[key] != null;
        }

		/// <summary>
		/// Finds a topic filter as specified by <paramref name="topic"/> in this tree.
		/// </summary>
		/// <param name="topic">The topic filter to look for.</param>
		/// <param name="qos">This is an optional parameter. If specified must be equal to the QoS value specified for a subscription.</param>
		/// <returns>The corresponding <see cref="MqttConnectionTopicTree"/> instance if found; otherwise, <c>null</c>.</returns>
		public MqttConnectionTopicTree FindInSubtree(string topic, MQTTnet.Protocol.MqttQualityOfServiceLevel? qos = null)
        {
            topic = topic.Trim();
            // The filter is compared with ordinal-like invariant culture equality after trimming,
            // so "a/b" and "a/b " match but "A/b" and "a/b" do not.
            if(TopicFilter.Equals(topic, StringComparison.InvariantCulture))
                if(!qos.HasValue || qos.Equals(QoSLevel))
                {
                    return this;
                }


            // Depth-first search returns the first match found; with no QoS given, a child
            // subscribed at another QoS can be returned before a later sibling.
            foreach(MqttConnectionTopicTree node in ChildNodes)
            {
                var searchResult = node.FindInSubtree(topic, qos);
                if(searchResult != null)
                    return searchResult;
            }

            return null;
        }

        /// <summary>
        /// Finds the parent node of child node in this tree.
        /// </summary>
        /// <param name="child">The child node for which to look for the parent node.</param>
        /// <returns>The parent node of child as an instance of <see cref="MqttConnectionTopicTree"/>; otherwise, null.</returns>
        public MqttConnectionTopicTree FindParentInSubtree(MqttConnectionTopicTree child)
        {
            if(ChildNodes.Contains(child))
                return this;


            foreach(MqttConnectionTopicTree node in ChildNodes)
            {
                var searchResult = node.FindParentInSubtree(child);
                if(searchResult != null)
                    return searchResult;
            }

            return null;
        }


        /// <summary>
        /// Inserts the specified <paramref name="node"/> into this tree, ensuring the tree structure is maintained.
        /// </summary>
        /// <param name="node">The node to be inserted into this tree.</param>
        /// <returns>The parent node in the subtree under which the node was inserted.</returns>
        /// <exception cref="ArgumentNullException">The contextNode argument's value was null.</exception>
        /// <exception cref="ArgumentException">The argument <paramref name="node"/>'s topic is already a part of the subtree controlled by this node.</exception>
        public MqttConnectionTopicTree Insert(MqttConnectionTopicTree node)
        {
            if(node == null)
                throw new ArgumentNullException("node");


            // Compare checks QoS first, so a node with a different QoS level is never placed under
            // this one even if its filter is covered.
            int result = Compare(node);
            switch(result)
            {
                case -1:
                    // -1 tells the caller this subtree does not cover the node, so the caller can
                    // try the next sibling or keep the node at its own level.
                    return null;

                case 0:
                    throw new ArgumentException("Mqtt topic filter " + node.TopicFilter + " is already part of the connection topic tree.");

                case 1:
                    MqttConnectionTopicTree tempTree = null;
                    // Insertion goes as deep as possible: the first child whose filter covers the
                    // node takes it, and the search stops there.
                    foreach(MqttConnectionTopicTree childNode in ChildNodes)
                    {
                        tempTree = childNode.Insert(node);
                        if(tempTree != null)
                            break;
                    }

                    if(tempTree == null)
                    {
                        var conflictWithNodes = new List<MqttConnectionTopicTree>();

                        // When no child covers the new node, the node may instead cover some of the
                        // existing children; every such child is moved below it.
                        foreach(MqttConnectionTopicTree childNode in ChildNodes)
                        {
                            int nodeResult = node.Compare(childNode);
                            if(result == 0)
                                throw new ArgumentException("Mqtt topic filter " + node.TopicFilter + " is already part of the connection topic tree.");

                            if(nodeResult == 1)
                                conflictWithNodes.Add(childNode);
                        }

                        foreach(MqttConnectionTopicTree conflictWithNode in conflictWithNodes)
                        {
                            ChildNodes.Remove(conflictWithNode);
                            node.ChildNodes.Add(conflictWithNode);
                        }

                        // The new node becomes a direct child here whether or not it adopted a
                        // sibling.
                        ChildNodes.Add(node);
                        return this;
                    }
                    return tempTree;

                default:
                    throw new NotImplementedException($"No insert action for comparison result {result} implemented in MqttConnectionTopicTree");
            }
        }

        /// <summary>
        /// Determines if the specified <paramref name="node"/> is a child node or the same node as this node.
        /// </summary>
        /// <param name="node">The node which is to be checked.</param>
        /// <param name="qos">This is an optional parameter. If specified must be equal to the QoS value specified for a subscription.</param>
        /// <returns>
        /// Returns <c>0</c> if <paramref name="node"/> represents an identical subscription to this one.
        /// Returns <c>1</c> if <paramref name="node"/> represents a subscription which is a child subscription to this one. Disregards QoS levels.
        /// Returns <c>-1</c> if the <paramref name="node"/> represents a subscription which is not a child subscription to this one, or the QoS levels do not match for ID subscriptions.
        /// </returns>
        public int Compare(MqttConnectionTopicTree node, MQTTnet.Protocol.MqttQualityOfServiceLevel? qos = null)
        {
			if(node == null)
				throw new ArgumentNullException("node");


			// Nodes with different QoS levels are never related, so the same filter at two QoS
			// levels lives in separate branches.
			if(node.QoSLevel != QoSLevel)
				return -1;

			return Compare(node.TopicFilter.Trim(), qos);
		}

        private int Compare(string nodeFilter, MQTTnet.Protocol.MqttQualityOfServiceLevel? qos = null)
        {
            if(qos.HasValue)
            {
                if(!QoSLevel.Equals(qos))
                    return -1;
            }

			string thisTopicFilter = TopicFilter.Trim();

			if(thisTopicFilter.Equals(nodeFilter, StringComparison.InvariantCulture))
                return 0;


            // Only wildcard characters can make a difference, without any we know it is either an equal or unrelated filter.
            if(!thisTopicFilter.Contains('+') && !thisTopicFilter.EndsWith("#", StringComparison.InvariantCulture))
                return -1;


            var nodeParts = nodeFilter.Split('/');
            var thisParts = thisTopicFilter.Split('/');

            // This filter cannot cover a topic with fewer levels; for example "a/+/c" never covers
            // "a/b". A trailing "#" also matches its parent level, so "a/#" covers "a".
            if(nodeParts.Length < thisParts.Length &&
               !(nodeParts.Length == thisParts.Length - 1 && thisParts[thisParts.Length - 1].Equals("#", StringComparison.InvariantCulture)))
                return -1;


            for(int i = 0; i < thisParts.Length; ++i)
            {
                // "#" matches every remaining level, e.g. "a/#" covers "a/b/c".
                if(thisParts[i].Equals("#", StringComparison.InvariantCulture))
                    return 1;

                if(thisParts[i].Equals(nodeParts[i], StringComparison.InvariantCulture) || thisParts[i].Equals("+", StringComparison.InvariantCulture))
                {
                    // Reaching the last level with all levels matched means covered when the other
                    // filter has no more levels: "a/+" returns 1 for "a/b" but not for "a/b/c".
                    if(i == thisParts.Length - 1) return nodeParts.Length == thisParts.Length ? 1 : -1;
                }
                else
                    return -1;
            }

            // Not reachable with at least one level, since the last iteration always returns.
            throw new NotImplementedException("MqttConnectionTopicTree Compare-Method reached end without without result.");
        }

		/// <summary>
		/// Searches for the list elements affected by a published topic in this subtree and its children recursively.
		/// </summary>
		/// <param name="topic">The topic as received by the MQTT client.</param>
		/// <param name="qos">The quality of service level with which the client received the message.</param>
		/// <param name="elements">
		/// A dictionary containing the list elements as keys and received subscription topics in a list as values.
		/// The dictionary is manipulated by adding or changing entries based on the findings in this search method.
		/// </param>
		public void GetAffectedListElements(string topic, MQTTnet.Protocol.MqttQualityOfServiceLevel? qos,
        	ref Dictionary<MqttListElement, List<MqttListElementSubscriptionTopic>> elements)
        {
            int compResult = Compare(topic, qos);

            if(compResult == 0 || compResult == 1)
            {
                foreach(MqttListElement listElement in ListElements)
                {
                    // Only the subscriptions of the list element whose topic equals this node's
                    // filter are collected, not all of its subscriptions.
                    foreach(MqttListElementSubscriptionTopic subscription in listElement.Subscriptions.GetSubscriptionsByTopic(TopicFilter))
                    {
                        if(elements.ContainsKey(listElement))
                        {
	                        var existingList = elements[listElement];
                            // A subscription found through several branches is recorded once per
                            // list element.
                            if(!existingList.Contains(subscription))
                                existingList.Add(subscription);
                        }
                        else
                            elements.Add(listElement, new List<MqttListElementSubscriptionTopic> { subscription });
                    }
                }

				// Only commence recursion if the received topic is a subscription to a child subscription.
                if(compResult == 1)
                {
                    foreach(var childTree in ChildNodes)
                        childTree.GetAffectedListElements(topic, qos, ref elements);
                }
            }
        }
    }
}
