using System.Runtime.Serialization;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    ///   Represents a list with MicrosoftGraph data.
    /// </summary>
    internal abstract class MicrosoftGraphListElementInfo : ReloadableListElementInfo
    {

        /// <summary>
        ///   Ignored during JSON serialization due to circular reference.
        /// </summary>
        [JsonIgnore]
        public new global::Obdenix.Designer.ConnectionManager.MicrosoftGraphConnectionInfo Connection
        {
            // The cast yields null when the base connection is of another type, so callers must
            // handle a null connection.
            get { return base.Connection as global::Obdenix.Designer.ConnectionManager.MicrosoftGraphConnectionInfo; }
            set
            {
                base.Connection = value;
            }
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftGraphListElementInfo.
        /// </summary>
        public MicrosoftGraphListElementInfo()
          : this(null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of type MicrosoftGraphListElementInfo.
        /// </summary>
        public MicrosoftGraphListElementInfo(string name)
          : base(name)
        {
            // Marks the fresh instance unchanged, so values set by the base constructor do not
            // count as user edits.
            this.SetUnchanged();
        }

        /// <summary>
        ///   When overridden in a derived class, creates a clone of an instance of this class.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            // No Graph-level fields are copied; the base class does the shared copying.
            return base.CloneProperties(clone.As<MicrosoftGraphListElementInfo>(c =>
            {
            }));
        }

        /// <summary>
        /// Clears Columns before JSON deserialization fills the object, so the columns left by the
        /// constructor are not mixed with the loaded ones.
        /// </summary>
        [OnDeserializing()]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            Columns = null;
        }

        /// <summary>
        /// Validates the list element with inline error messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
        }
    }
}
