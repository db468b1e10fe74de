/*
 * Models an MQTT list data source: a set of topic subscriptions, a message type that decides the
 * column layout, a queue size and an enabled flag. CreateColumnsFromSubscriptions rebuilds Columns
 * from the subscriptions and the message type and, when asked, fills Items through
 * InitializeItems. Simple columns take their names from subscription titles, which
 * GenerateEmptySubscriptionTitles can fill in where they are blank. Validate adds message-type
 * rules on top of the base and connection checks. WriteXmlElements writes the settings, then the
 * base elements, then the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{ 
  [DisplayIcon("pb_datasource_mqtt_broker")]
  internal class MqttListElementInfo : ConnectionListElementInfo
  {
    #region Poperties

    private int _queueSize;
    public int QueueSize
    {
      get
      {
        return _queueSize;
      }
      set
      {
        SetProperty(value, ref _queueSize);
      }
    }

    private MqttMessageType _messageType;
    public MqttMessageType MessageType
    {
      get
      {
        return _messageType;
      }
      set
      {
        SetProperty(value, ref _messageType);
      }
    }

    private MqttListElementSubscriptionTopicInfoCollection _subscriptions;
    public MqttListElementSubscriptionTopicInfoCollection Subscriptions
    {
      get
      {
        return _subscriptions;
      }
      set
      {
        SetProperty(value, ref _subscriptions, raiseHasChanged: true);
      }
    }

    private bool _isEnabled;
    public bool IsEnabled
    {
      get
      {
        return _isEnabled;
      }
      set
      {
        SetProperty(value, ref _isEnabled);
      }
    }

    /// <summary>
    /// Typed view of the inherited connection; the getter yields null when the stored connection is
    /// not an MqttConnectionInfo.
    /// </summary>
    [JsonIgnore]
    public new MqttConnectionInfo Connection
    {
      get
      {
        return base.Connection as MqttConnectionInfo;
      }
      set
      {
        base.Connection = value;
      }
    }

    #endregion

    #region Constructors

    public MqttListElementInfo() : this(null) {}

    /// <summary>
    /// Sets the defaults (queue size 15, Simple, an empty subscription collection, enabled) and
    /// calls SetUnchanged only after all of them.
    /// </summary>
    public MqttListElementInfo(string name) : base(name)
    {
      Licenses = [License.Enterprise, License.Community];

      QueueSize = 15;
      MessageType = MqttMessageType.Simple;
      Subscriptions = new MqttListElementSubscriptionTopicInfoCollection();
      IsEnabled = true;
      Licenses = [License.Enterprise, License.Community];

      SetUnchanged();
    }

    #endregion

    /// <summary>
    /// Always replaces Columns with a new collection. With a null or empty subscription list it
    /// also clears Items and stops. Otherwise Simple gets one string column per subscription title,
    /// while Dynamic and Advanced get three fixed columns; the second is Title for Dynamic and
    /// Topic for Advanced.
    /// </summary>
    public void CreateColumnsFromSubscriptions(bool createItems = false)
    {
      if (Subscriptions == null || Subscriptions.Count == 0)
      {
        Columns = new ListElementColumnInfoCollection();
        this.Items.Clear();

        return;
      }

      Columns = new ListElementColumnInfoCollection();

      switch (this.MessageType)
      {
        case MqttMessageType.Simple:

          foreach (MqttListElementSubscriptionTopicInfo subscriptionInfo in this.Subscriptions)
          {
            Columns.Add(new ListElementColumnInfo {Name = subscriptionInfo.Title, ElementName = subscriptionInfo.Title, DataType = DataElementInfoTypes.String});
          }
          break;

        case MqttMessageType.Dynamic:

          Columns.Add(new ListElementColumnInfo {Name = "Timestamp", ElementName = "Timestamp"});
          Columns.Add(new ListElementColumnInfo {Name = "Title", ElementName = "Title"});
          Columns.Add(new ListElementColumnInfo {Name = "Message", ElementName = "Message"});
          break;

        case MqttMessageType.Advanced:

          Columns.Add(new ListElementColumnInfo {Name = "Timestamp", ElementName = "Timestamp"});
          Columns.Add(new ListElementColumnInfo {Name = "Topic", ElementName = "Topic"});
          Columns.Add(new ListElementColumnInfo {Name = "Message", ElementName = "Message"});
          break;
      }

      // Items are rebuilt only on request and only when the message type produced columns; an
      // unmatched message type leaves Columns empty and Items untouched.
      if (Columns.Count > 0 && createItems)
      {
        InitializeItems();
      }
    }

    /// <summary>
    /// Clears Items, then builds one template row with an empty string property per column name.
    /// Rows are added by message type: Simple gets a single row, Dynamic gets one row per
    /// subscription, and Advanced gets QueueSize rows (15 by default).
    /// </summary>
    private void InitializeItems()
    {
      this.Items.Clear();

      ObjectElementInfo objectElementInfo = new ObjectElementInfo();

      foreach(ListElementColumnInfo columnInfo in this.Columns)
      {
        objectElementInfo.Add(new StringElementInfo(columnInfo.Name, ""));
      }

      switch (this.MessageType)
      {
        case MqttMessageType.Simple:

          this.Items.Add(objectElementInfo);
          break;

        case MqttMessageType.Dynamic:

          foreach (MqttListElementSubscriptionTopicInfo subscriptionInfo in this.Subscriptions)
          {
            // Cloned so that each subscription row carries its own Title value; the Title property
            // exists because Dynamic always creates a Title column.
            ObjectElementInfo clonedObjectElementInfo = objectElementInfo.Clone() as ObjectElementInfo;
            clonedObjectElementInfo.Properties["Title"].Value = subscriptionInfo.Title;
            this.Items.Add(clonedObjectElementInfo);
          }

          break;

        case MqttMessageType.Advanced:

          for (int i = 0; i < this.QueueSize; i++)
          {
            this.Items.Add(objectElementInfo);
          }
          break;
      }
    }

    /// <summary>
    /// Gives every subscription with a blank title a generated one that differs from the titles
    /// already in use. Non-empty titles are gathered first, skipping case-insensitive repeats, so
    /// generated names avoid all of them.
    /// </summary>
    public void GenerateEmptySubscriptionTitles()
    {
      List<string> titles = new List<string>();

      foreach (MqttListElementSubscriptionTopicInfo subscription in this.Subscriptions)
      {
        if (!string.IsNullOrEmpty(subscription.Title) && !titles.Contains(subscription.Title, StringComparison.InvariantCultureIgnoreCase))
        {
          titles.Add(subscription.Title);
        }
      }

      // For a blank title with filter "plant/temp", the candidate is "plant_temp". If that is
      // taken, the suffixes _0, _1 and so on are tried until one is free. Each assigned title
      // joins the list, so two blank subscriptions with the same filter get "plant_temp" and
      // "plant_temp_0".
      foreach (MqttListElementSubscriptionTopicInfo subscription in this.Subscriptions.Where((s) => string.IsNullOrEmpty(s.Title)))
      {
        uint postfix = 0;
        string generatedTitle = subscription.CreateTitle();
        string title = string.Empty;
        
        if (!titles.Contains(generatedTitle))
        {
          title = generatedTitle;
        }
        else
        {
          while (title.IsNullOrEmpty() || titles.Contains(title))
          {
            // Throws once the suffix counter reaches uint.MaxValue, so the counter cannot wrap
            // around.
            if(postfix == uint.MaxValue)
            {
              throw new ArgumentOutOfRangeException(ResourcesHelper.GetValue("_General_CouldNotGenerateUniqueTitle_MaxAmountOfTitles_0_Reached_", uint.MaxValue));
            }

            title = generatedTitle + "_" + postfix++.ToString(CultureInfo.InvariantCulture);
          }
        }

        subscription.Title = title;
        titles.Add(title);
      }
    }

    protected override object CloneOverride()
    {
      return new MqttListElementInfo();
    }

    /// <summary>
    /// Subscriptions is cloned rather than shared, and the collection's clone copies each entry, so
    /// the copy can be edited without touching the original.
    /// </summary>
    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As(delegate(MqttListElementInfo c)
      {
        c.QueueSize = QueueSize;
        c.MessageType = MessageType;
        c.IsEnabled = IsEnabled;
        c.Subscriptions = this.Subscriptions.Clone() as MqttListElementSubscriptionTopicInfoCollection;
      }));
    }

    /// <summary>
    /// Runs before the serializer fills this object and sets Columns to null.
    /// </summary>
    [OnDeserializing()]
    internal void OnDeserializingMethod(StreamingContext context)
    {
      Columns = null;
    }

    /// <summary>
    /// The context flag is set only for the base validation and cleared right after it, so the
    /// remaining checks here run with it false.
    /// </summary>
    public override void Validate(ValidationResultCollection messages)
    {
      ObjectContext.Set(ObjectContextID.DoNotCheckForExistingDataSourceColumns, true);

      base.Validate(messages);

      ObjectContext.Set(ObjectContextID.DoNotCheckForExistingDataSourceColumns, false);

      if (Connection != null)
      {
        Connection.Validate(messages);
      }

      switch (MessageType)
      {
        case MqttMessageType.Simple:
        {
          // For Simple, an empty title is reported once however many there are. A repeated title,
          // compared case-insensitively, is recorded with the zero-based index of its first
          // repeat. For titles "A", "a", "A", only "a (1)" is listed.
          List<string> titles = [];
          Dictionary<string, string> duplicates = new (StringComparer.InvariantCultureIgnoreCase);
          bool errorEmptyTitle = false;
          int i = 0;

          foreach (MqttListElementSubscriptionTopicInfo subscription in Subscriptions.Cast<MqttListElementSubscriptionTopicInfo>())
          {
            string title = subscription.Title;

            if (string.IsNullOrEmpty(title))
            {
              if (!errorEmptyTitle)
              {
                messages.AddError(ResourcesHelper.GetValue("MqttListElementInfo_SubscriptionTitlesMustNotBeEmptyForMessageType_Simple_"));
                errorEmptyTitle = true;
              }
            }
            else if (titles.Contains(title, StringComparison.InvariantCultureIgnoreCase))
            {
              if (!duplicates.ContainsKey(title))
              {
                duplicates.Add(title, $"({i})");
              }
            }
            else
            {
              titles.Add(title);
            }
            
            i++;
          }

          if (duplicates.Count > 0)
          {
            // The message is the header, a blank line, and then one "title (index)" line per
            // duplicate.
            var message = ResourcesHelper.GetValue("MqttListElementInfo_TitlesMustBeUnique_DuplicatesAre_") + "\r\n";

            foreach (var entry in duplicates)
            {
              message += "\r\n" + entry.Key + " " + entry.Value;
            }

            messages.AddError(message);
          }
          break;
        }
        
        case MqttMessageType.Advanced:
        {
          // Advanced needs at least one queue slot; Dynamic adds no rule of its own here.
          if (QueueSize < 1)
          {
            messages.AddError(ResourcesHelper.GetValue("MqttListElementInfo_QueueSizeMustNotBeNegativeForMQTTList_"));
          }
          break;
        }
      }

      // This check applies to every message type, and the per-subscription rules run only when at
      // least one subscription exists.
      if (Subscriptions.Count == 0)
      {
        messages.AddError(ResourcesHelper.GetValue("MqttListElementInfo_AtLeastOneSubscriptionMustBeDefinedForMQTTList_"));
      }
      else
      {
        Subscriptions.Validate(messages);
      }
    }

    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
      base.WriteXmlAttributesForStartElement(writer);
    }

    /// <summary>
    /// Writes QueueSize, MessageType as the enum name, IsEnabled, the inherited elements, and then
    /// the Subscriptions block, which is left out when there are no subscriptions.
    /// </summary>
    protected override void WriteXmlElements(XmlTextWriter writer)
    {
      writer.WriteElementString("QueueSize", QueueSize.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("MessageType", MessageType.ToString());
      writer.WriteElementString("IsEnabled", IsEnabled.ToString());

      base.WriteXmlElements(writer); 

      Subscriptions.ToXml(writer);
    }

    /// <summary>
    /// Simple lists offer only the text and table grid controls; other message types use the
    /// inherited menu.
    /// </summary>
    public override List<ControlMenuItem> GetControlMenuItems()
    {
      if(this.MessageType == MqttMessageType.Simple)
      {
        return new List<ControlMenuItem>() 
        { 
          new ControlMenuItem() { Name = ResourcesHelper.GetValue("_General_Text_1"), IconName = "pb_control_text", TypeName = "TextBlockItem"},
          new ControlMenuItem() { Name = ResourcesHelper.GetValue("MainWindow_TableGrid"), IconName = "pb_control_table_grid", TypeName = "TableGridItem"}
        };
      }
      else
      {
        return base.GetControlMenuItems();
      }
    }
  }
}
