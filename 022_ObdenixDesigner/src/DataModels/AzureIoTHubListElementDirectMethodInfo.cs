/*
 * Describes one named direct method of an Azure IoT Hub list element together with its script, and
 * supports clone, validation and XML output. The constructor and the deserialization hook both
 * leave Script non-null. ToXml writes a single DirectMethod element with no children.
 */
using System.Runtime.Serialization;
using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels {

    internal class AzureIoTHubListElementDirectMethodInfo : InfoObject {

        #region Field

        private string _name;
        private SimpleScriptInfo _script;

        #endregion

        #region Constructor

        public AzureIoTHubListElementDirectMethodInfo() {
            // Starts with an empty script so that Clone and ToXml have an object to read;
            // SetUnchanged follows this default.
            Script = new SimpleScriptInfo();
            SetUnchanged();
        }

        #endregion

        #region Property

        public string Name {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        public SimpleScriptInfo Script {
            get => _script;
            set => SetProperty(value, ref _script, nameof(Script), true);
        }

        #endregion


        /// <summary>
        /// Restores an empty script when loaded data had none, because CloneProperties needs a
        /// non-null Script for Script.Clone().
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializingMethod(StreamingContext context) {
            if (Script == null) {
                Script = new SimpleScriptInfo();
            }
        }

        #region InfoObject Members

        protected override object CloneOverride() {
            return new AzureIoTHubListElementDirectMethodInfo();
        }

        protected override object CloneProperties(object clone) {
            return base.CloneProperties(clone.As<AzureIoTHubListElementDirectMethodInfo>(c => {
                c.Name = Name;
                c.Script = (SimpleScriptInfo)Script.Clone();
            }));
        }

        public override void Validate(ValidationResultCollection messages) {
            base.Validate(messages);

            // Name must pass IsValidName; being non-blank is not enough.
            if (!Name.IsValidName()) {
                messages.AddError(ResourcesHelper.GetValue("AzureIoTHubListElementDirectMethodInfo_NameIsNotValidForAzureIoTHubList_"));
            }

            // A method with no script text is an error, whether Script is null or its text is
            // blank.
            if (Script == null || Script.Script.IsNullOrWhiteSpace()) {
                messages.AddError(ResourcesHelper.GetValue("AzureIoTHubListElementDirectMethodInfo_ScriptForAzureIoTHubListIsMissing_"));
            }
        }

        #endregion

        /// <summary>
        /// Writes one DirectMethod element with a Name attribute. A Script attribute is added only
        /// when the script text is non-blank.
        /// </summary>
        public void ToXml(XmlTextWriter writer) {
            writer.WriteStartElement("DirectMethod");
            writer.WriteAttributeString("Name", Name);
            var script = Script?.Script;
            if (script.IsNotNullOrWhiteSpace()) {
                writer.WriteAttributeString("Script", script);
            }

            writer.WriteEndElement();
        }
    }
}
