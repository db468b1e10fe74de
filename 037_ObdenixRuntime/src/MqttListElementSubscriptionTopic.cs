/*
 * Holds one subscription entry: a title, a topic filter, a datapath into the message, and a QoS
 * level. It is read from a Topic element, where the element text is the filter and the attributes
 * supply the rest. Missing attributes fall back to an empty title and datapath and to QoS
 * AtMostOnce.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;
using MQTTnet.Protocol;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime
{
	[DebuggerDisplay("{Value}")]
	public class MqttListElementSubscriptionTopic : DataElement
	{
		private string _title;
		private string _topicFilter;
		private string _datapath;
		private MqttQualityOfServiceLevel _qosLevel;
		
		public string Title
		{
			get => _title;
			set => SetProperty(value, ref _title);
		}
		
		public string TopicFilter
		{
			get => _topicFilter;
			set => SetProperty(value, ref _topicFilter);
		}
		
		public string Datapath
		{
			get => _datapath;
			set => SetProperty(value, ref _datapath);
		}
		
		public MqttQualityOfServiceLevel QosLevel
		{
			get => _qosLevel;
			set => SetProperty(value, ref _qosLevel);
		}

		#region Constructor

		public MqttListElementSubscriptionTopic()
		{
			Title = string.Empty;
			TopicFilter = string.Empty;
			Datapath = string.Empty;
			QosLevel = MqttQualityOfServiceLevel.AtMostOnce;
		}

		#endregion

		public static MqttListElementSubscriptionTopic FromXml(XElement element)
		{
			// The element must be named "Topic"; this call throws before any values are read.
			element.ThrowIfNameAndTypeIsNotValid("Topic");
			
			return new MqttListElementSubscriptionTopic
			{
				TopicFilter = element?.Value ?? string.Empty, 
				QosLevel = element.AttributeValueOrDefault<MqttQualityOfServiceLevel>("QosLevel", MqttQualityOfServiceLevel.AtMostOnce),
				Title = element.AttributeValueOrDefault("Title", string.Empty),
				Datapath = element.AttributeValueOrDefault("Datapath", string.Empty)
			};
		}
		

		/// <summary>
		/// Two entries are equal only when all four values match. Title, filter and datapath are
		/// compared case-sensitively.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is MqttListElementSubscriptionTopic sub)
			{
				if (!Title.Equals(sub.Title)) { return false; }
				if (!TopicFilter.Equals(sub.TopicFilter)) { return false; }
				if (!Datapath.Equals(sub.Datapath)) { return false; }
				if (QosLevel != sub.QosLevel) { return false; }

				return true;
			}

			return false;
		}

		public override string ToString()
		{
			return $"{Title} ({TopicFilter}, {QosLevel})";
		}
	}
}
