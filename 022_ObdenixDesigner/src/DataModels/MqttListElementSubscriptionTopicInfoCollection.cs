/*
 * Holds the subscriptions of an MQTT list. It adds lookup by title, exact lookup by topic filter,
 * per-row validation, a deep clone and XML output.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
  internal class MqttListElementSubscriptionTopicInfoCollection : InfoObjectCollection<MqttListElementSubscriptionTopicInfo>
  {
    public MqttListElementSubscriptionTopicInfo this[string value]
    {
      get
      {
        return GetByStringSelector(value, (t) => t.Title, false);
      }
    }

    /// <summary>
    /// Matches topic filters by exact, case-sensitive invariant-culture comparison, not by MQTT
    /// wildcard rules. It returns a new list, which is empty when nothing matches.
    /// </summary>
    public List<MqttListElementSubscriptionTopicInfo> GetSubscriptionsByTopic(string topic)
    {
      List<MqttListElementSubscriptionTopicInfo> subscriptions = new List<MqttListElementSubscriptionTopicInfo>();
      foreach (MqttListElementSubscriptionTopicInfo subscription in this)
      {
        if (subscription.TopicFilter.Equals(topic, StringComparison.InvariantCulture))
        {
          subscriptions.Add(subscription);
        }
      }

      return subscriptions;
    }

    /// <summary>
    /// Rows are numbered from zero. The general header error is added only while messages is still
    /// empty, so it appears at most once and not at all after earlier errors. Each row without a
    /// filter then adds its own error naming the quoted title and the row number.
    /// </summary>
    public override void Validate(ValidationResultCollection messages)
    {
      base.Validate(messages);

      int row = 0;
      foreach (MqttListElementSubscriptionTopicInfo subInfo in this)
      {
        if (String.IsNullOrWhiteSpace(subInfo.TopicFilter))
        {
          if (messages.Count == 0)
          {
            messages.AddError(ResourcesHelper.GetValue("MqttListElementSubscriptionTopicInfoCollection_SubscriptionsAreNotDefinedCorrectly_"));
          }
          
          messages.AddError(ResourcesHelper.GetValue("MqttListElementSubscriptionTopicInfoCollection_NoTopicFilterForRow_0_Defined_", $"\"{subInfo.Title}\" ({row})"));
        }
        row++;
      }
    }

    /// <summary>
    /// Clones each subscription into the new collection, so no entry is shared with the original.
    /// </summary>
    protected override object CloneOverride()
    {
      MqttListElementSubscriptionTopicInfoCollection clone = new MqttListElementSubscriptionTopicInfoCollection();
      foreach (MqttListElementSubscriptionTopicInfo subInfo in this)
      {
        clone.Add(subInfo.Clone() as MqttListElementSubscriptionTopicInfo);
      }
      return clone;
    }

    /// <summary>
    /// Writes nothing, not even an empty Subscriptions element, when the collection is empty.
    /// </summary>
    public void ToXml(XmlTextWriter writer)
    {
      if (this.Count > 0)
      {
        writer.WriteStartElement("Subscriptions");
        foreach (MqttListElementSubscriptionTopicInfo subInfo in this)
        {
          subInfo.ToXml(writer);
        }
        writer.WriteEndElement();
      }
    }
  }
}
