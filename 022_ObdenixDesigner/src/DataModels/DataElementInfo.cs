using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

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
                if (CloneValueProperty)
                {
                    element.Value = _value is ICloneable cloneable ? cloneable.Clone() : _value;
                }
            }

            return base.CloneProperties(clone);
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
