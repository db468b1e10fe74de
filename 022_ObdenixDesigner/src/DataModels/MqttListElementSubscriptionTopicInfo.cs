/*
 * Describes one MQTT subscription of a list: its title, topic filter, QoS level and data path. A
 * title that is not a valid column name is rewritten when it is assigned. CreateTitle derives a
 * fallback title from the filter, ToXml writes the subscription as a Topic element, and Equals
 * compares all four values.
 */
using System;
using MQTTnet.Protocol;
using System.Xml;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels
{
  public class MqttListElementSubscriptionTopicInfo : InfoObject
  {
    #region Properties

    private string _title;
    public string Title
    {
      get
      {
        return _title;
      }
      // A value that fails IsValidColumnName goes through ReplaceColumnName before it is stored,
      // so the getter can return text that differs from what was assigned.
      set
      {
        if (!DataSourceHelper.IsValidColumnName(value))
        {
          value = DataSourceHelper.ReplaceColumnName(value);
        }

        SetProperty(value, ref _title);
      }
    }

    private string _topicFilter;
    public string TopicFilter
    {
      get
      {
        return _topicFilter;
      }
      set
      {
        SetProperty(value, ref _topicFilter);
      }
    }

    private MqttQualityOfServiceLevel _qosLevel;
    public MqttQualityOfServiceLevel QosLevel
    {
      get
      {
        return _qosLevel;
      }
      set
      {
        SetProperty(value, ref _qosLevel);
      }
    }

    private string _datapath;
    public string Datapath
    {
      get
      {
        return _datapath;
      }
      set
      {
        SetProperty(value, ref _datapath);
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Defaults to QoS AtMostOnce and an empty title, and calls SetUnchanged after both are set.
    /// </summary>
    public MqttListElementSubscriptionTopicInfo()
    {
      QosLevel = MqttQualityOfServiceLevel.AtMostOnce;
      Title = String.Empty;

      SetUnchanged();
    }

    #endregion

    /// <summary>
    /// A null or whitespace filter gives "_". Otherwise each '/' becomes '_' and wildcards are
    /// kept, so "site/+/temp" yields "site_+_temp".
    /// </summary>
    public string CreateTitle()
    {
      if (string.IsNullOrWhiteSpace(TopicFilter))
      {
        return "_";
      }

      return TopicFilter.Replace('/', '_');
    }

    protected override object CloneOverride()
    {
      return new MqttListElementSubscriptionTopicInfo();
    }

    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As(delegate(MqttListElementSubscriptionTopicInfo c)
      {
        c.Title = Title;
        c.TopicFilter = TopicFilter;
        c.QosLevel = QosLevel;
        c.Datapath = Datapath;
      }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
      base.Validate(messages);
    }

    /// <summary>
    /// Writes a Topic element with QosLevel (as the enum name), Title and Datapath attributes, and
    /// the topic filter as its text.
    /// </summary>
    public void ToXml(XmlTextWriter writer)
    {
      writer.WriteStartElement("Topic");
      writer.WriteAttributeString("QosLevel", this.QosLevel.ToString());
      writer.WriteAttributeString("Title", this.Title);

      writer.WriteAttributeString("Datapath", this.Datapath);

      writer.WriteValue(this.TopicFilter);

      writer.WriteEndElement();
    }

    /// <summary>
    /// For each string, two nulls count as equal and a null against a value does not; non-null
    /// strings compare ordinally and case-sensitively. Any other object type, or null, returns
    /// false.
    /// </summary>
    public override bool Equals(object obj)
    {
      MqttListElementSubscriptionTopicInfo subInfo = obj as MqttListElementSubscriptionTopicInfo;
      if (subInfo != null)
      {
        if ((this.Title == null && subInfo.Title != null) || (this.Title != null && subInfo.Title == null) || !this.Title?.Equals(subInfo.Title) == true)
        {
          return false;
        }
        if ((this.TopicFilter == null && subInfo.TopicFilter != null) || (this.TopicFilter != null && subInfo.TopicFilter == null) || !this.TopicFilter?.Equals(subInfo.TopicFilter) == true)
        {
          return false;
        }
        if ((this.Datapath == null && subInfo.Datapath != null) || (this.Datapath != null && subInfo.Datapath == null) || !this.Datapath?.Equals(subInfo.Datapath) == true)
        {
          return false;
        }
        if (this.QosLevel != subInfo.QosLevel)
        {
          return false;
        }

        return true;
      }

      return false;
    }
  }
}
