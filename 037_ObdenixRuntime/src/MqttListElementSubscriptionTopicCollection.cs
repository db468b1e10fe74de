/*
 * A collection of subscription entries, indexed by title and built from a Subscriptions element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
	public class MqttListElementSubscriptionTopicCollection : DataCollection<MqttListElementSubscriptionTopic>
	{
		public new MqttListElementSubscriptionTopic this[string value]
			=> GetByStringSelector(value, (t) => t.Title);

		/// <summary>
		/// Matches the filter text exactly and ordinally, so wildcards such as "+" and "#" are
		/// compared as literal characters and not expanded.
		/// </summary>
		public List<MqttListElementSubscriptionTopic> GetSubscriptionsByTopic(string topic)
		{
			var result = new List<MqttListElementSubscriptionTopic>();
			foreach (var elem in this)
			{
				if (elem.TopicFilter.Equals(topic, StringComparison.InvariantCulture))
				{
					result.Add(elem);
				}
			}
			return result;
		}

		public static MqttListElementSubscriptionTopicCollection FromXml(XElement element)
		{
			// Throws unless the element is named "Subscriptions". Child elements other than Topic
			// are skipped.
			element.ThrowIfNameAndTypeIsNotValid("Subscriptions");
			var mqttSubscriptionCollection = new MqttListElementSubscriptionTopicCollection();
			foreach (var elem in element.Elements())
			{
				if (elem.Name.LocalName.Equals("Topic", StringComparison.Ordinal))
				{
					mqttSubscriptionCollection.Add(MqttListElementSubscriptionTopic.FromXml(elem));
				}
			}

			return mqttSubscriptionCollection;
		}
	}
}
