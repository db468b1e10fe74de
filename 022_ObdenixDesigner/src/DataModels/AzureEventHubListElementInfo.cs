/*
 * Holds the settings of an Azure Event Hub list element: an Event Hub connection string, an entity
 * path, a storage connection string, a storage container name, a queue size and a script. All of
 * them are change-tracked properties set through SetProperty. The constructor sets defaults and
 * adds two columns, Timestamp and Message, then calls SetUnchanged. Clone builds a blank instance
 * with CloneOverride and fills it in CloneProperties. Validate adds one error for each blank
 * setting. The two XML overrides write the script as an attribute of the start element, and the
 * other settings as child elements placed ahead of the base elements.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels {
    [DisplayIcon("pb_datasource_azure_event_hub")]
    internal class AzureEventHubListElementInfo : ListElementInfo {

        #region Field

        private string _eventHubConnectionString;
        private string _eventHubEntityPath;
        private string _storageConnectionString;
        private string _storageContainerName;
        /// <summary>
        /// Set to 15 by the constructor and written to XML as text.
        /// </summary>
        private int _queueSize;
        private SimpleScriptInfo _script;

        #endregion

        #region Property

        public string EventHubConnectionString {
            get => _eventHubConnectionString;
            set => SetProperty(value, ref _eventHubConnectionString, nameof(EventHubConnectionString));
        }

        public string EventHubEntityPath {
            get => _eventHubEntityPath;
            set => SetProperty(value, ref _eventHubEntityPath, nameof(EventHubEntityPath));
        }

        public string StorageConnectionString {
            get => _storageConnectionString;
            set => SetProperty(value, ref _storageConnectionString, nameof(StorageConnectionString));
        }

        public string StorageContainerName {
            get => _storageContainerName;
            set => SetProperty(value, ref _storageContainerName, nameof(StorageContainerName));
        }

        public int QueueSize {
            get => _queueSize;
            set => SetProperty(value, ref _queueSize, nameof(QueueSize ));
        }

        public SimpleScriptInfo Script {
            get => _script;
            set => SetProperty(value, ref _script, nameof(Script), true);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the named constructor with a null name, so both constructors set the same
        /// defaults.
        /// </summary>
        public AzureEventHubListElementInfo() : this(null) {
        }

        public AzureEventHubListElementInfo(string name) : base(name) {
            // Licenses lists Enterprise and Community for this element type.
            Licenses = new[] {License.Enterprise, License.Community };
            QueueSize = 15;
            Script = new SimpleScriptInfo();
            // Columns are added in this order: Timestamp, then Message.
            Columns.Add(new ListElementColumnInfo { Name = "Timestamp", ElementName = "Timestamp" });
            Columns.Add(new ListElementColumnInfo { Name = "Message", ElementName = "Message" });
            // Called after every default has been assigned through SetProperty, so it is the last
            // step of the constructor.
            SetUnchanged();
        }

        /// <summary>
        /// Runs after deserialization. Loaded data without a script gets an empty SimpleScriptInfo,
        /// because CloneProperties calls Script.Clone() without a null check.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializingMethod(StreamingContext context) {
            if (Script == null) {
                Script = new SimpleScriptInfo();
            }
        }

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            // Returns a blank instance; CloneProperties then copies this object's values into it.
            return new AzureEventHubListElementInfo();
        }

        /// <summary>
        /// Copies each setting into the clone and gives it its own script object through
        /// Script.Clone(); the base call then copies the inherited state.
        /// </summary>
        protected override object CloneProperties(object clone) {
            return base.CloneProperties(clone.As<AzureEventHubListElementInfo>(c => {
                c.EventHubConnectionString = EventHubConnectionString;
                c.EventHubEntityPath = EventHubEntityPath;
                c.StorageConnectionString = StorageConnectionString;
                c.StorageContainerName = StorageContainerName;
                c.QueueSize = QueueSize;
                c.Script = (SimpleScriptInfo)Script.Clone();
            }));
        }

        /// <summary>
        /// Base errors are added first. All four checks then run independently, so an element with
        /// all four settings blank gets four errors here.
        /// </summary>
        public override void Validate(ValidationResultCollection messages) {
            base.Validate(messages);

            if (EventHubConnectionString.IsNullOrWhiteSpace()) {
                messages.AddError(ResourcesHelper.GetValue("AzureEventHubListElementInfo_EventHubConnectionStringForAzureEventHubListIsMissing_"));
            }

            if (EventHubEntityPath.IsNullOrWhiteSpace()) {
                messages.AddError(ResourcesHelper.GetValue("AzureEventHubListElementInfo_EventHubEntityPathForAzureEventHubListIsMissing_"));
            }

            if (StorageConnectionString.IsNullOrWhiteSpace()) {
                messages.AddError(ResourcesHelper.GetValue("AzureEventHubListElementInfo_StorageConnectionStringForAzureEventHubListIsMissing_"));
            }

            if (StorageContainerName.IsNullOrWhiteSpace()) {
                messages.AddError(ResourcesHelper.GetValue("AzureEventHubListElementInfo_StorageContainerNameForAzureEventHubListIsMissing_"));
            }
        }

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer) {
            base.WriteXmlAttributesForStartElement(writer);
            // Script may be null, or its text may be blank; the Script attribute is left out in
            // both cases.
            var script = Script?.Script;
            if(script.IsNotNullOrWhiteSpace()) {
                writer.WriteAttributeString("Script", script);
            }
        }

        protected override void WriteXmlElements(XmlTextWriter writer) {
            writer.WriteElementString("EventHubConnectionString", EventHubConnectionString);
            writer.WriteElementString("EventHubEntityPath", EventHubEntityPath);
            writer.WriteElementString("StorageConnectionString", StorageConnectionString);
            writer.WriteElementString("StorageContainerName", StorageContainerName);
            // These five elements are written before the base elements, so they come first inside
            // the list element.
            writer.WriteElementString("QueueSize", QueueSize.ToString());
            
            base.WriteXmlElements(writer);
        }
        #endregion
    }
}
