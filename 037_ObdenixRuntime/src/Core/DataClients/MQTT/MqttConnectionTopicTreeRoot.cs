using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime.Core.DataClients.MQTT
{
	/// <summary>
	/// Represents the root node in an <see cref="MqttConnectionTopicTree"/> of a connected MQTT data client.
	/// </summary>
	public class MqttConnectionTopicTreeRoot
    {
        /// <summary>
        /// Retrieves a node from any of the 3 subscription trees for the specified key/topic filter.
        /// </summary>
        /// <param name="key">The key/topic filter to search for.</param>
        /// <returns>A list of <see cref="MqttConnectionTopicTree"/>, containing top level elements matching the topic filter;
        /// Empty if none are found.</returns>
        public List<MqttConnectionTopicTree> this[string key]
        {
            get { return FindInTree(key); }
        }


        /// <summary>
        /// Direct child element nodes of this root node. 
        /// </summary>
        public List<MqttConnectionTopicTree> FirstNodes { get; }

	    /// <summary>
	    /// Create a new instance of <see cref="MqttConnectionTopicTreeRoot"/>.
	    /// </summary>
	    public MqttConnectionTopicTreeRoot()
        {
            FirstNodes = new List<MqttConnectionTopicTree>();
        }


        /// <summary>
        /// Determines if the subscription tree contains the specified topicFilter.
        /// </summary>
        /// <param name="key">The topic to search for.</param>
        /// <returns>A <see langword="bool"/> value indicating if the topic is contained by the tree.</returns>
        public bool Contains(string key)
        {
            return this[key].Count > 0;
        }


		/// <summary>
		/// Searches the tree to find trees matching the specified <paramref name="topicFilter"/>.
		/// </summary>
		/// <param name="topicFilter">The topic filter corresponding to the subscription which is to be found.</param>
		/// <returns>A list containing the matching subscription trees.</returns>
		public List<MqttConnectionTopicTree> FindInTree(string topicFilter)
        {
            var result = new List<MqttConnectionTopicTree>();
            // Each QoS level is searched separately because the same filter can exist once per QoS
            // level, giving up to one hit per level and top-level node.
            foreach(MQTTnet.Protocol.MqttQualityOfServiceLevel qos in Enum.GetValues(typeof(MQTTnet.Protocol.MqttQualityOfServiceLevel)))
            {
	            foreach(MqttConnectionTopicTree node in FirstNodes)
	            {
		            var searchResult = node.FindInSubtree(topicFilter, qos);
		            if(searchResult != null)
			            result.Add(searchResult);
	            }
            }

			return result;
        }

        /// <summary>
        /// Searches the tree to find the tree element matching the specified <paramref name="topicFilter"/>.
        /// </summary>
        /// <param name="topicFilter">The topic filter corresponding to the subscription which is to be found.</param>
        /// <param name="qos">The qos corresponding to the subscription which is to be found.</param>
        /// <returns>The matching subscription tree or null if no tree exists for the specified <paramref name="topicFilter"/> and <param name="qos" />.</returns>
        public MqttConnectionTopicTree FindInTree(string topicFilter, MQTTnet.Protocol.MqttQualityOfServiceLevel qos)
        {
	        foreach(MqttConnectionTopicTree node in FirstNodes)
	        {
		        var searchResult = node.FindInSubtree(topicFilter, qos);
		        if(searchResult != null)
			        return searchResult;
	        }

			return null;
        }

        /// <summary>
        /// Searches the tree to find the parent of a specified <paramref name="child"/> node.
        /// </summary>
        /// <param name="child">The child node of which the parent needs to be found.</param>
        /// <returns>The parent node of the specified child node; otherwise, null.</returns>
        private MqttConnectionTopicTree FindParent(MqttConnectionTopicTree child)
        {
            // Top-level nodes have no parent, which is reported as null just like a node that is
            // not found; callers tell the two cases apart by checking FirstNodes.
            if(FirstNodes.Contains(child))
                return null;


            foreach(MqttConnectionTopicTree node in FirstNodes)
            {
                var searchResult = node.FindParentInSubtree(child);
                if(searchResult != null)
                    return searchResult;
            }

            return null;
        }

        /// <summary>
        /// Retrieves a collection of subscriptions registered in this tree (including sub-subscriptions).
        /// </summary>
        /// <returns>A collection of subscriptions which are registered in this tree (including sub-subscriptions).</returns>
        public Dictionary<string, MQTTnet.Protocol.MqttQualityOfServiceLevel> GetCurrentSubscriptions()
        {
            var result = new Dictionary<string, MQTTnet.Protocol.MqttQualityOfServiceLevel>();

            // Only top-level filters are returned, since the nested filters are covered by them. A
            // filter at the top level under two QoS levels is returned once with the highest level.
            foreach(MqttConnectionTopicTree node in FirstNodes)
            {
                MQTTnet.Protocol.MqttQualityOfServiceLevel existingQos;
                if(!result.TryGetValue(node.TopicFilter, out existingQos) || node.QoSLevel > existingQos)
                    result[node.TopicFilter] = node.QoSLevel;
            }

            return result;
        }

        /// <summary>
        /// Retrieves the list elements of which the MQTT subscriptions are affected by an incoming publish topic, assisting in faster and more
        /// efficient processing of new values received on a topic.
        /// </summary>
        /// <param name="topic">The topic as received by the client.</param>
        /// <returns>A collection of <see cref="MqttListElement"/>. The list of <see cref="MqttListElementSubscriptionTopic"/> is the collection of
        /// subscriptions which are affected within the list element.</returns>
        public Dictionary<MqttListElement, List<MqttListElementSubscriptionTopic>> GetAffectedListElements(string topic, MQTTnet.Protocol.MqttQualityOfServiceLevel? qos = null)
        {
	        var result = new Dictionary<MqttListElement, List<MqttListElementSubscriptionTopic>>();
            foreach(var node in FirstNodes)
                node.GetAffectedListElements(topic, qos, ref result);

            return result;
        }

        /// <summary>
        /// Adds all Mqtt subscriptions of this list element to the subscription tree, creating tree branches if
        /// required.
        /// </summary>
        /// <param name="listElement">The list element containing the subscription(s) to add to the tree.</param>
        public void Add(MqttListElement listElement)
        {
            foreach(var subscription in listElement.Subscriptions)
                Add(listElement, subscription);
        }


        /// <summary>
        /// Adds a new subscription from the list element to the subscription tree, creating new branches if required.
        /// </summary>
        /// <param name="listElement">The list element containing the subscription which needs to be added to the tree.</param>
        /// <param name="subscription">The subscription to add to the tree for the related MQTT client.</param>
        public void Add(MqttListElement listElement, MqttListElementSubscriptionTopic subscription)
        {
            var topicFilter = subscription.TopicFilter;
            var existingInstance = FindInTree(topicFilter, subscription.QosLevel);

            // An existing node for the same filter and QoS only gets the list element added; a
            // list element already present is left unchanged.
            if(existingInstance != null)
            {
                if(!existingInstance.ListElements.Contains(listElement))
                {
                    existingInstance.ListElements.Add(listElement);
                    return;
                }
            }
            else
            {
                var insertNode = new MqttConnectionTopicTree(topicFilter, subscription.QosLevel);
                insertNode.ListElements.Add(listElement);

                MqttConnectionTopicTree resultNode = null;
                MqttConnectionTopicTree resultRootNode = null;

                // The first top-level node that covers the new node takes it in, and the loop
                // stops there.
                foreach(var rootNode in FirstNodes)
                {
                    resultNode = rootNode.Insert(insertNode);
                    if(resultNode != null)
                    {
                        resultRootNode = rootNode;
                        break;
                    }
                }


                // No top-level node covers the new node, so it becomes a top-level node and
                // adopts every top-level node it covers.
                if(resultNode == null)
                {
                    var resolveNodes = new List<MqttConnectionTopicTree>();
                    
                    foreach(MqttConnectionTopicTree child in FirstNodes)
                    {
                        if(insertNode.Compare(child) == 1)
                            resolveNodes.Add(child);
                    }

                    foreach(MqttConnectionTopicTree resolveNode in resolveNodes)
                    {
                        FirstNodes.Remove(resolveNode);
                        insertNode.ChildNodes.Add(resolveNode);
                    }
                    FirstNodes.Add(insertNode);
                }
                else if(resultNode!=resultRootNode)
                {
                    FirstNodes.Remove(resultRootNode);
                    FirstNodes.Add(resultNode);
                }
            }
        }


        /// <summary>
        /// Removes the specified <paramref name="listElement" /> from the subscription tree.
        /// </summary>
        /// <param name="listElement">The list element to remove from the tree.</param>
        public void Remove(MqttListElement listElement)
        {
            foreach(var subscription in listElement.Subscriptions)
                Remove(listElement, subscription);
        }

        /// <summary>
        /// Removes the specified <paramref name="subscription" /> for a list element from the subscription tree.
        /// </summary>
        /// <param name="listElement">The list element to remove the subscription from.</param>
        /// <param name="subscription">The subscription to remove from the tree.</param>
        public void Remove(MqttListElement listElement, MqttListElementSubscriptionTopic subscription)
        {
            var topicFilter = subscription.TopicFilter;

            var node = FindInTree(topicFilter, subscription.QosLevel);

            if(node != null)
            {
                // The parent is looked up before the node is detached, because it cannot be found
                // once the node is removed.
                MqttConnectionTopicTree parent = FindParent(node);

                node.ListElements.Remove(listElement);
                // The node stays as long as any other list element still uses the subscription.
                if(node.ListElements.Any())
                    return;

                if(parent != null)
                    parent.ChildNodes.Remove(node);
                else if(FirstNodes.Contains(node))
                    FirstNodes.Remove(node);
                else
                    throw new System.InvalidOperationException("Cannot correctly remove node from MQTT subscription tree. Parent not found.");

                // Children of a removed node move up one level so that their subscriptions remain
                // in the tree.
                if(node.ChildNodes.Any())
                {
                    if(parent != null)
                        parent.ChildNodes.AddRange(node.ChildNodes);

                    else
                        FirstNodes.AddRange(node.ChildNodes);

                }
            }
        }


        /// <summary>
        /// Clears collection and removes all items.
        /// </summary>
        public void Clear()
        {
            FirstNodes.Clear();
        }
    }
}
