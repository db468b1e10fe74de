using System.Xml;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    ///   Holds properties of a MicrosoftToDoTask.
    /// </summary>
    public class MicrosoftToDoTaskInfo : InfoObject
    {
        /// <summary>
        /// Id is the key the collection indexer matches on.
        /// </summary>
        private string _id;
        public string Id
        {
            get { return _id; }
            set { SetProperty(value, ref _id, "Id"); }
        }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(value, ref _displayName, "DisplayName"); }
        }


        /// <summary>
        ///   Initializes a new instance of type MicrosoftToDoTaskInfo.
        /// </summary>
        public MicrosoftToDoTaskInfo()
        {
        }

        /// <summary>
        ///   Creates a clone of this instance.
        /// </summary>
        protected override object CloneOverride()
        {
            // Only Id and DisplayName are copied; a field added later must also be set here or the
            // clone will lose it.
            return new MicrosoftToDoTaskInfo
            {
                Id = Id,DisplayName = DisplayName
            };
        }

        /// <summary>
        /// Serializes the MicrosoftToDoTaskInfo instance to XML.
        /// </summary>
        /// <param name="writer">The current XML writer.</param>
        public virtual void ToXml(XmlTextWriter writer)
        {
        }
    }
}
