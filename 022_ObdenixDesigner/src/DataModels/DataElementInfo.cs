using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The base of every element of a package's data: a named value that scripts, bindings and
    /// controls refer to by <see cref="Name"/>. It is written to the runtime's XML as an element
    /// named after its type without the "ElementInfo" suffix ("CsvListElementInfo" is "CsvList").
    /// </summary>
    public abstract class DataElementInfo : InfoObject
    {
        private string _name;
        private object _value;
        private bool _triggerRefreshScriptOnLoad = true;
        private string _path = string.Empty;
        private EventScriptInfoCollection<DataEventScriptInfo> _events = new EventScriptInfoCollection<DataEventScriptInfo>();
        private License[] _licenses = { License.Basic, License.Professional, License.Enterprise, License.Community };

        protected DataElementInfo()
            : this(null)
        {
        }

        protected DataElementInfo(string name)
        {
            _name = name;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        public virtual object Value
        {
            get => _value;
            set => SetProperty(value, ref _value, nameof(Value));
        }

        /// <summary>
        /// Gets or sets the folder of the package explorer the element is shown in ("" is the root,
        /// sub folders are separated by '/').
        /// </summary>
        [Browsable(false)]
        [ShowInGrid(false)]
        public string Path
        {
            get => _path;
            set => SetProperty(value, ref _path, nameof(Path));
        }

        /// <summary>
        /// Gets or sets the scripts run on the element's events; the runtime knows "Refreshed".
        /// </summary>
        [Browsable(false)]
        [ShowInGrid(false)]
        public EventScriptInfoCollection<DataEventScriptInfo> Events
        {
            get => _events;
            set => SetProperty(value, ref _events, nameof(Events), true);
        }

        /// <summary>
        /// Gets the .NET type of the element's value.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [ShowInGrid(false)]
        public virtual Type Type => _value?.GetType() ?? typeof(object);

        /// <summary>
        /// Gets the name of the value's type, as shown next to the element in script snippets.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [ShowInGrid(false)]
        public string TypeName => Type.Name;

        /// <summary>
        /// Gets or sets the licence tiers under which a box may run this element. Elements that
        /// need a higher tier set it in their constructor; the rest are allowed under every tier.
        /// It is not stored with the package, so a package file cannot widen it.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [ShowInGrid(false)]
        public License[] Licenses
        {
            get => _licenses;
            set => SetProperty(value, ref _licenses, nameof(Licenses));
        }

        /// <summary>
        /// Gets the name of the element's type, under which the package stores it.
        /// </summary>
        public string ElementTypeName => GetType().Name;

        /// <summary>
        /// Gets or sets a value indicating whether the element formula should be executed once on
        /// load to connect properties correctly.
        /// </summary>
        public virtual bool TriggerRefreshScriptOnLoad
        {
            get => _triggerRefreshScriptOnLoad;
            set => SetProperty(value, ref _triggerRefreshScriptOnLoad, nameof(TriggerRefreshScriptOnLoad));
        }

        /// <summary>
        /// Gets a value indicating whether a clone copies <see cref="Value"/>; elements that copy
        /// their value themselves turn it off.
        /// </summary>
        [JsonIgnore]
        protected virtual bool CloneValueProperty => true;

        protected override object CloneProperties(object clone)
        {
            if (clone is DataElementInfo element)
            {
                element._name = _name;
                element._triggerRefreshScriptOnLoad = _triggerRefreshScriptOnLoad;
                element._licenses = _licenses;
                element._path = _path;
                element.Events = _events?.Clone() as EventScriptInfoCollection<DataEventScriptInfo>;
                if (CloneValueProperty)
                {
                    element.Value = _value is ICloneable cloneable ? cloneable.Clone() : _value;
                }
            }

            return base.CloneProperties(clone);
        }

        /// <summary>
        /// Creates the primitive element that holds <paramref name="value"/>: text, a number (any
        /// numeric value is stored as a double), a boolean, an object (a collection of elements)
        /// or a list (a collection of objects). A null value gives an empty text element.
        /// </summary>
        public static DataElementInfo Create(string name, object value)
        {
            switch (value)
            {
                case null:
                    return new StringElementInfo(name);
                case string text:
                    return new StringElementInfo(name, text);
                case bool state:
                    return new BooleanElementInfo(name, state);
                case double number:
                    return new NumberElementInfo(name, number);
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or decimal:
                    return new NumberElementInfo(name, Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
                case DataElementInfoCollection properties:
                    return new ObjectElementInfo(name) { Value = properties };
                case ObjectElementInfoCollection items:
                    return new ListElementInfo(name) { Items = items };
                default:
                    throw new NotSupportedException($"A data element cannot hold a value of type '{value.GetType().Name}'.");
            }
        }

        /// <summary>
        /// Gets the controls offered in the package explorer's context menu to show this element.
        /// </summary>
        public virtual List<ControlMenuItem> GetControlMenuItems() => new List<ControlMenuItem>();

        /// <summary>
        /// Gets the names of the other data elements this element refers to.
        /// </summary>
        public virtual IList<string> GetDataElementReferences() => new List<string>();

        /// <summary>
        /// Tells whether this element refers to the given data element.
        /// </summary>
        public virtual bool IsDataElementUsed(DataElementInfo element) => GetDataElementReferences().Contains(element.Name);

        /// <summary>
        /// Renames the references to a data element that this element holds.
        /// </summary>
        public virtual void UpdateDataElementReferences(string oldName, string newName)
        {
        }

        /// <summary>
        /// Writes the element for the runtime: attributes first, then child elements.
        /// </summary>
        public virtual void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement(GetXmlElementName());
            WriteXmlAttributesForStartElement(writer);
            WriteXmlElements(writer);
            WriteXmlEvents(writer);
            writer.WriteEndElement();
        }

        protected virtual string GetXmlElementName()
        {
            string typeName = GetType().Name;
            int genericMark = typeName.IndexOf('`');
            if (genericMark >= 0)
            {
                typeName = typeName.Substring(0, genericMark);
            }

            foreach (string suffix in new[] { "ElementInfo", "Info" })
            {
                if (typeName.EndsWith(suffix, StringComparison.Ordinal))
                {
                    return typeName.Substring(0, typeName.Length - suffix.Length);
                }
            }

            return typeName;
        }

        protected virtual void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            writer.WriteAttributeString("Name", Name ?? string.Empty);
            if (TriggerRefreshScriptOnLoad)
            {
                writer.WriteAttributeString("TriggerRefreshScriptOnLoad", "True");
            }
        }

        protected virtual void WriteXmlElements(XmlTextWriter writer)
        {
        }

        /// <summary>
        /// Writes the events that have a script, as the runtime reads them: an "Events" element
        /// with one "Event" (Name, Script) each.
        /// </summary>
        private void WriteXmlEvents(XmlTextWriter writer)
        {
            var events = Events?.Where(e => !string.IsNullOrWhiteSpace(e.Name) && !string.IsNullOrWhiteSpace(e.Script)).ToArray();
            if (events == null || events.Length == 0)
            {
                return;
            }

            writer.WriteStartElement("Events");
            foreach (var eventScript in events)
            {
                writer.WriteStartElement("Event");
                writer.WriteAttributeString("Name", eventScript.Name);
                writer.WriteAttributeString("Script", eventScript.Script);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public override string ToString() => Name ?? base.ToString();
    }

    /// <summary>
    /// A data element whose value is of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class DataElementInfo<T> : DataElementInfo
    {
        protected DataElementInfo()
            : base()
        {
        }

        protected DataElementInfo(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets <typeparamref name="T"/>, the type the element's value has.
        /// </summary>
        [JsonIgnore]
        public override Type Type => typeof(T);

        /// <summary>
        /// Gets or sets the value as its own type; a missing value reads as the type's default.
        /// </summary>
        [JsonIgnore]
        public T ValueOfType
        {
            get => Value is T value ? value : default;
            set => Value = value;
        }
    }
}
