/*
 * Holds the settings of an Azure IoT Hub list element: a connection string, a queue size, a
 * script, a property collection and a collection of direct methods. The constructor sets defaults
 * and adds three columns, Timestamp, Topic and Message, then calls SetUnchanged. Clone copies the
 * values and clones the script and both collections. Validate checks the connection string and
 * hands the direct methods to their collection. XML output puts the script in an attribute, then
 * writes the settings, the base elements, the properties and the direct methods, in that order.
 */
using System.Runtime.Serialization;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels {
    [DisplayIcon("pb_datasource_azure_iot_hub")]
    internal class AzureIoTHubListElementInfo : ListElementInfo {
        #region Field

        private string _connectionString;
        private int _queueSize;
        private SimpleScriptInfo _script;
        private PropertyInfoCollection _properties;
        private AzureIoTHubListElementDirectMethodInfoCollection _directMethods;

        #endregion

        #region Property

        public string ConnectionString {
            get => _connectionString;
            set => SetProperty(value, ref _connectionString, nameof(ConnectionString));
        }

        public int QueueSize {
            get => _queueSize;
            set => SetProperty(value, ref _queueSize, nameof(QueueSize ));
        }

        public SimpleScriptInfo Script {
            get => _script;
            set => SetProperty(value, ref _script, nameof(Script), true);
        }

        public PropertyInfoCollection Properties {
            get => _properties;
            set => SetProperty(value, ref _properties, nameof(Properties), true);
        }

        public AzureIoTHubListElementDirectMethodInfoCollection DirectMethods {
            get => _directMethods;
            set => SetProperty(value, ref _directMethods, nameof(DirectMethods), true);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Chains with a null name so both constructors share one set of defaults.
        /// </summary>
        public AzureIoTHubListElementInfo() : this(null) {
        }

        public AzureIoTHubListElementInfo(string name) : base(name) {
            Licenses = new[] {License.Enterprise, License.Community };
            // Default queue size of 15; WriteXmlElements writes it as invariant-culture text.
            QueueSize = 15;
            Script = new SimpleScriptInfo();
            // Both collections start empty. CloneProperties, Validate and WriteXmlElements call
            // members on them directly, so they must stay non-null.
            Properties = new PropertyInfoCollection();
            DirectMethods = new AzureIoTHubListElementDirectMethodInfoCollection();
            Columns.Add(new ListElementColumnInfo { Name = "Timestamp", ElementName = "Timestamp" });
            Columns.Add(new ListElementColumnInfo { Name = "Topic", ElementName = "Topic" });
            Columns.Add(new ListElementColumnInfo { Name = "Message", ElementName = "Message" });
            SetUnchanged();
        }

        /// <summary>
        /// Gives loaded data without a script an empty one, since CloneProperties calls
        /// Script.Clone().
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
            return new AzureIoTHubListElementInfo();
        }

        protected override object CloneProperties(object clone) {
            return base.CloneProperties(clone.As<AzureIoTHubListElementInfo>(c => {
                c.ConnectionString = ConnectionString;
                c.QueueSize = QueueSize;
                c.Script = (SimpleScriptInfo)Script.Clone();
                // Both collections are cloned, so the clone's property list and direct-method list
                // are separate collection objects.
                c.Properties = Properties.Clone() as PropertyInfoCollection;
                c.DirectMethods = DirectMethods.Clone() as AzureIoTHubListElementDirectMethodInfoCollection;
            }));
        }

        public override void Validate(ValidationResultCollection messages) {
            base.Validate(messages);

            if (ConnectionString.IsNullOrWhiteSpace()) {
                messages.AddError(ResourcesHelper.GetValue("AzureIoTHubListElementInfo_ConnectionStringForAzureIoTHubListIsMissing_"));
            }

            // Direct methods are validated only when there is at least one; their errors go into
            // the same messages list.
            if (DirectMethods.Count > 0) {
                DirectMethods.Validate(messages);
            }
        }

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer) {
            base.WriteXmlAttributesForStartElement(writer);
            var script = Script?.Script;
            if (script.IsNotNullOrWhiteSpace()) {
                writer.WriteAttributeString("Script", script);
            }
        }

        protected override void WriteXmlElements(XmlTextWriter writer) {
            writer.WriteElementString("ConnectionString", ConnectionString);
            // The invariant culture makes the number text independent of the machine's culture
            // settings.
            writer.WriteElementString("QueueSize", QueueSize.ToString(System.Globalization.CultureInfo.InvariantCulture));

            base.WriteXmlElements(writer);

            // Properties and DirectMethods are written after the base elements; DirectMethods
            // writes nothing when it is empty.
            Properties.ToXml(writer);
            DirectMethods.ToXml(writer);
        }

        #endregion
    }
}
