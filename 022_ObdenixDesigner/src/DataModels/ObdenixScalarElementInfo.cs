/*
 * Holds the shared settings of a single-valued data element and persists them as XML. These
 * settings are save, read and write access, an optional value constraint, hub MQTT sharing and
 * set-on-upload, and each one is a backing field changed through SetProperty. CloneProperties
 * copies every setting onto a clone and then hands it to the base class's copy. The XML writers
 * put the value in a child element and the settings in attributes of the start tag, followed by an
 * optional Constraint child element.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Used as base class for all single elements, i.e. boolean, number, string, time
    /// </summary>
    internal abstract class ObdenixScalarElementInfo<T> : DataElementInfo<T>, IPersistableElement, Obdenix.Common.Data.IUploadDefinedVariable
    {
        /// <summary>
        /// Written to XML only when true and the element sits directly in the current package's
        /// data element list.
        /// </summary>
        bool _save;
        /// <summary>
        /// Indicates if the value of the data element is saved.
        /// </summary>
        public bool Save
        {
            get { return _save; }
            set { SetProperty(value, ref _save, nameof(Save)); }
        }

        bool _canRead;
        public virtual bool CanRead
        {
            get { return _canRead; }
            set { SetProperty(value, ref _canRead, nameof(CanRead)); }
        }

        bool _canWrite;
        public virtual bool CanWrite
        {
            get { return _canWrite; }
            set { SetProperty(value, ref _canWrite, nameof(CanWrite)); }
        }

        DataElementConstraint _constraint;
        public DataElementConstraint Constraint
        {
            get { return _constraint; }
            set { SetProperty(value, ref _constraint, nameof(Constraint), true); }
        }

        bool _shareWithObdenixHubMqtt;
        /// <summary>
        /// Indicates if the data element's value should be shared with a remote Obdenix Hub.
        /// </summary>
        public bool ShareWithObdenixHubMqtt
        {
            get { return _shareWithObdenixHubMqtt; }
            set { SetProperty(value, ref _shareWithObdenixHubMqtt, nameof(ShareWithObdenixHubMqtt)); }
        }

        /// <summary>
        /// Persisted only when ShareWithObdenixHubMqtt is also true and the topic is non-empty, so
        /// a topic set while sharing is off is not written on save.
        /// </summary>
        string _hubMqttTopic;
        /// <summary>
        /// (optional) The MQTT Topic under which the values of this data element
        /// should be published when ShareWithObdenixHubMqtt is true.
        /// </summary>
        public string HubMqttTopic
        {
            get { return _hubMqttTopic; }
            set { SetProperty(value, ref _hubMqttTopic, nameof(HubMqttTopic)); }
        }

        bool _setValueOnUpload;

        public bool SetValueOnUpload
        {
            get { return _setValueOnUpload; }
            set { SetProperty(value, ref _setValueOnUpload, nameof(SetValueOnUpload)); }
        }

        public ObdenixScalarElementInfo(string name, object value) : base(name)
        {
            Value = value;
        }

        protected ObdenixScalarElementInfo()
               : base(null)
        {
        }

        protected ObdenixScalarElementInfo(string name) : base(name)
        {
        }


        protected override object CloneOverride()
        {
            return new BooleanElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Copies each setting of this level onto the clone and passes the result on to the
            // base class's copy.
            return base.CloneProperties(clone.As<ObdenixScalarElementInfo<T>>(c =>
            {
                c.Save = Save;
                c.CanRead = CanRead;
                c.CanWrite = CanWrite;
                // The constraint is copied through its Clone method and written to the backing
                // field directly, bypassing the setter. When this element has none, the clone's
                // own constraint is left unchanged.
                if (Constraint != null)
                    c._constraint = Constraint.Clone() as DataElementConstraint;
                c.ShareWithObdenixHubMqtt = ShareWithObdenixHubMqtt;
                c.HubMqttTopic = HubMqttTopic;
                c.SetValueOnUpload = SetValueOnUpload;
            }));
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            // List and time elements write no Value element here.
            if (!(this is IListElement || this is TimeElementInfo))
            {
                // Falls back to default(T) when Value is null. For T = int that writes "0". For a
                // reference type T both are null, so an empty Value element is written.
                writer.WriteElementString("Value", Value?.ToString() ?? default(T)?.ToString() ?? string.Empty);
            }
        }

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            PackageInfo package = ObjectContext.Get<PackageInfo>();

            // Save is persisted only for elements found directly in the current package's data
            // element list.
            bool isContained = package.Data.Elements.Contains(this);

            if (!HubMqttTopic.IsNullOrEmpty() && ShareWithObdenixHubMqtt)
            {
                writer.WriteAttributeString("HubMqttTopic", HubMqttTopic);
            }
            // Flags are written only when true, so a missing attribute stands for false.
            if (ShareWithObdenixHubMqtt)
            {
                writer.WriteAttributeString("ShareWithObdenixHubMqtt", "True");
            }

            if (Save)
            {
                if (isContained)
                {
                    writer.WriteAttributeString("Save", "True");
                }
            }
            if (CanRead)
            {
                writer.WriteAttributeString("CanRead", "True");
            }
            if (CanWrite)
            {
                writer.WriteAttributeString("CanWrite", "True");
            }

            if (SetValueOnUpload)
            {
                writer.WriteAttributeString("SetValueOnUpload", "True");
            }

            // The Constraint child must come after every attribute of the start tag, because once
            // a child element has started, the writer can no longer add attributes to the outer
            // element.
            if (Constraint != null)
            {
                writer.WriteStartElement("Constraint");
                // xml:space="preserve" marks whitespace in allowed values and regex patterns as
                // significant for readers that honor it.
                writer.WriteAttributeString("xml", "space", null, "preserve");
                writer.WriteAttributeString("Type", Constraint.Type.ToString());
                // Constraint types other than string and number get only the Type attribute.
                switch (Constraint.Type)
                {
                    case ConstraintType.StringConstraint:
                        var stringConstraint = (StringElementConstraint)Constraint;
                        // Values holds one of two things. A string array of allowed values is
                        // written as Values/Value children, with null entries as empty text. A
                        // single string is written as the Regex attribute. Any other content
                        // writes nothing besides Type.
                        if (stringConstraint.Values is string[] values)
                        {
                            writer.WriteStartElement("Values");
                            foreach (var s in values)
                            {
                                writer.WriteStartElement("Value");
                                writer.WriteString(s ?? string.Empty);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        else if (stringConstraint.Values is string regexOption)
                        {
                            writer.WriteAttributeString("Regex", stringConstraint.Values.ToString());
                        }
                        break;
                    case ConstraintType.NumberConstraint:
                        var numberConstraint = (NumberElementConstraint)Constraint;
                        // Numbers use the invariant culture, so the decimal separator does not
                        // depend on the machine.
                        writer.WriteAttributeString("Min", Convert.ToString(numberConstraint.Min, CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Max", Convert.ToString(numberConstraint.Max, CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("TickSize", Convert.ToString(numberConstraint.TickSize, CultureInfo.InvariantCulture));
                        break;
                }
                writer.WriteEndElement();
            }
        }
    }
}
