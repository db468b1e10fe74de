using System.Collections;
using System.Collections.Generic;
using Wellano.Common;

namespace ERPConnect
{
    /// <summary>
    /// RFC parameter collection.
    /// Contains parameters of the following types:
    /// <see cref="ERPConnect.RFCStructure" />,
    /// <see cref="ERPConnect.RFCTable" />,
    /// <see cref="System.String" /> and
    /// primitive types (e.g. <see cref="System.Int32" />)
    /// </summary>
    public sealed class RFCParameterCollection : IList<RFCParameter>, IXmlPersist
    {
        /// <summary>
        /// The inner list.
        /// </summary>
        private readonly NamedList<RFCParameter> parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="RFCParameterCollection"/> class.
        /// </summary>
        public RFCParameterCollection()
        {
            parameters = new NamedList<RFCParameter>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RFCParameterCollection"/> class.
        /// </summary>
        /// <param name="capacity">The capacity.</param>
        private RFCParameterCollection(int capacity)
        {
            // Used by NewSuppliedParameters, sized for the case where every parameter is supplied.
            parameters = new NamedList<RFCParameter>(capacity);
        }

        /// <summary>
        /// Returns a new collection holding the same parameter instances, not copies, in their
        /// original order. A change made through either collection shows in both. Unsupplied
        /// parameters are left out, and an empty source gives an empty result.
        /// </summary>
        internal RFCParameterCollection NewSuppliedParameters()
        {
            var cln = new RFCParameterCollection(Count);
            foreach (RFCParameter param in this)
            {
                if (param.IsSupplied)
                {
                    cln.Add(param);
                }
            }

            return cln;
        }

        // IEnumerable<RFCParameter> Members
        // -----------------------------------------
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Collections.Generic.IEnumerator{RFCParameter}"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<RFCParameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        // IEnumerable Members
        // -------------------
        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the parameters to an array, starting at the specified index.
        /// </summary>
        /// <param name="array">The target array.</param>
        /// <param name="arrayIndex">The index in the target array at which copying begins.</param>
        public void CopyTo(RFCParameter[] array, int arrayIndex)
        {
            parameters.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count
        {
            get { return parameters.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        bool ICollection<RFCParameter>.IsReadOnly
        {
            // Always writable; the list members below all modify the inner list.
            get { return false; }
        }

        /// <summary>
        /// Determines whether the <see cref="RFCParameterCollection" /> contains the specified parameter.
        /// </summary>
        /// <param name="item">The value.</param>
        /// <returns>
        ///     <c>true</c> if the specified value is found; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(RFCParameter item)
        {
            return parameters.Contains(item);
        }

        /// <summary>
        /// Determines whether the <see cref="RFCParameterCollection" /> contains the specified parameter by its name.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>
        ///     <c>true</c> if the value is found; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string parameterName)
        {
            // A name lookup that returns false instead of throwing when the name is absent.
            return parameters.TryGetIndex(parameterName, out _);
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="RFCParameterCollection" />.
        /// </summary>
        public int IndexOf(RFCParameter item)
        {
            return parameters.IndexOf(item);
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <value></value>
        public RFCParameter this[int index]
        {
            get { return parameters[index]; }
            set { parameters[index] = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="RFCParameter" /> with the specified name.
        /// </summary>
        /// <value></value>
        public RFCParameter this[string name]
        {
            get { return parameters[name]; }
            set { parameters[name] = value; }
        }

        // IList<RFCParameter> Members
        // -------------------------------

        /// <summary>
        /// Adds an item to the <see cref="RFCParameterCollection" />.
        /// </summary>
        public void Add(RFCParameter newParameter)
        {
            parameters.Add(newParameter);
        }

        /// <summary>
        /// Adds a new <see cref="RFCParameter" /> to the <see cref="RFCParameterCollection"/>.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="type">Type of the <see cref="RFCParameter"/>.</param>
        /// <param name="length">Length of the <see cref="RFCParameter"/>.</param>
        /// <param name="decimals">Count decimals.</param>
        /// <param name="paramValue">Initial <see cref="RFCParameter"/> value.</param>
        /// <returns>The parameter added.</returns>
        public RFCParameter Add(string name, RFCTYPE type, int length, int decimals, object paramValue)
        {
            // Returns the instance that was added, so the caller can go on setting its value.
            var parameter = new RFCParameter(name, type, length, decimals, paramValue);
            Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Adds a new <see cref="RFCParameter" /> to the <see cref="RFCParameterCollection"/>.
        /// The parameter value is automatically initialized with an instance of an appropriate type
        /// (e.g. <see cref="RFCTYPE.ITAB" />: <see cref="RFCTable" /> with <see cref="RFCTableColumn" />s and no rows).
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="type">Type of the <see cref="RFCParameter"/>.</param>
        /// <param name="length">Length of the <see cref="RFCParameter"/>.</param>
        /// <param name="decimals">Count decimals.</param>
        /// <returns>The parameter added.</returns>
        public RFCParameter Add(string name, RFCTYPE type, int length, int decimals)
        {
            var parameter = new RFCParameter(name, type, length, decimals);
            Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Adds a new <see cref="RFCParameter" /> to the <see cref="RFCParameterCollection"/>.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="type">Type of the <see cref="RFCParameter"/>.</param>
        /// <param name="length">Length of the <see cref="RFCParameter"/>.</param>
        /// <returns>The parameter added.</returns>
        public RFCParameter Add(string name, RFCTYPE type, int length)
        {
            var parameter = new RFCParameter(name, type, length);
            Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Adds a new <see cref="RFCParameter" /> to the <see cref="RFCParameterCollection"/>.
        /// The parameter value is automatically initialized with an instance of an appropriate type
        /// (e.g. <see cref="RFCTYPE.ITAB" />: <see cref="RFCTable" /> with <see cref="RFCTableColumn" />s and no rows).
        /// The length is set to 1.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="type">Type of the <see cref="RFCParameter"/>.</param>
        /// <returns>The parameter added.</returns>
        public RFCParameter Add(string name, RFCTYPE type)
        {
            // Length follows the per-type defaults of RFCParameter(name, type). INT gets 4 and
            // FLOAT 8; only types without a specific default get 1.
            var parameter = new RFCParameter(name, type);
            Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Adds a new <see cref="RFCParameter" /> to the <see cref="RFCParameterCollection"/>.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>The parameter added.</returns>
        public RFCParameter Add(string name, RFCTableColumnCollection columns)
        {
            // The parameter becomes a STRUCTURE whose Length is the columns' row length.
            var parameter = new RFCParameter(name, columns);
            Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Inserts an item to the <see cref="RFCParameterCollection"/> at the specified index.
        /// </summary>
        public void Insert(int index, RFCParameter item)
        {
            parameters.Insert(index, item);
        }

        /// <summary>
        /// Removes the <see cref="IList{RFCParameter}"/> item at the specified index.
        /// </summary>
        public void RemoveAt(int index)
        {
            parameters.RemoveAt(index);
        }

        /// <summary>
        /// Removes the <see cref="RFCParameter"/> with the specified parameter name.
        /// </summary>
        public void RemoveAt(string parameterName)
        {
            parameters.RemoveAt(parameterName);
        }

        /// <summary>
        /// Removes the specified parameter from the <see cref="RFCParameterCollection" />.
        /// </summary>
        public bool Remove(RFCParameter item)
        {
            return parameters.Remove(item);
        }

        /// <summary>
        /// Removes all items from the <see cref="RFCParameterCollection" />.
        /// </summary>
        public void Clear()
        {
            parameters.Clear();
        }

        /// <summary>
        /// Writes each parameter as a sibling element in collection order, with no wrapping
        /// element. The caller writes the enclosing element.
        /// </summary>
        void IXmlPersist.Write(System.Xml.XmlWriter writer)
        {
            foreach (RFCParameter parameter in this)
            {
                ((IXmlPersist)parameter).Write(writer);
            }
        }

        /// <summary>
        /// Reads sibling start elements until the reader reaches an end element or the end of
        /// input, appending them in document order. Parameters already in the collection are kept.
        /// </summary>
        void IXmlPersist.Read(System.Xml.XmlReader reader)
        {
            while (reader.IsStartElement())
            {
                // A CHAR placeholder of length 1 and 0 decimals. The element's attributes
                // overwrite Type, Length and Decimals, and any missing attribute keeps these
                // defaults.
                var parameter = new RFCParameter(string.Empty, RFCTYPE.CHAR);
                ((IXmlPersist)parameter).Read(reader);
                Add(parameter);
            }
        }

        internal void Align(bool isUnicode)
        {
            foreach (RFCParameter parameter in this)
            {
                // Only parameters with a Length of 0 or less change; the rest keep their length.
                parameter.Align(isUnicode);
            }
        }
    }
}
