/*
 * Models one input of a block as an ordered, optionally named list of fields plus an optional
 * connection to another block. Every AppendField* helper builds a specific field and routes it
 * through InsertFieldAt, which names it, inserts it, binds it to the owning block and marks that
 * block dirty. All of them return the input itself, so calls can be chained during block setup.
 * ValueInput and StatementInput require a name, create their connection in the constructor and
 * differ in the XML element name that ToXml writes. Disposal cascades to the fields and the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace Obdenix.BuildingBlocks
{
    public abstract class Input : INamedItem, IDisposable
    {
        /// <summary>
        /// Set on the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool _disposed;


        public string Name { get; }


        public Block SourceBlock { get; set; }


        public bool IsVisible { get; set; }


        public FieldAlignment Align { get; set; }


        public FieldCollection Fields { get; }


        /// <summary>
        /// The base constructor leaves this null; StatementInput and ValueInput assign one in their
        /// constructors, and SetCheck, GetCheck and ToXml read it.
        /// </summary>
        public Connection Connection { get; protected set; }


        public bool HasConnection
        {
            get { return this.Connection != null; }
        }


        public object Data { get; set; }


        /// <summary>
        /// ToXml uses this as the element name; the base returns "value" and StatementInput
        /// overrides it with "statement".
        /// </summary>
        protected virtual string XmlElementName
        {
            get { return "value"; }
        }


        public Input(Block sourceBlock, string name)
        {
            // An empty name is stored as null, so Name is either null or non-empty; CanSerialize
            // checks for that.
            this.Name = string.IsNullOrEmpty(name) ? null : name;
            this.SourceBlock = sourceBlock.GetOrThrowIfNull("sourceBlock");
            this.IsVisible = true;
            this.Fields = new FieldCollection();
        }


        public void Dispose()
        {
            this.Dispose(true);
            // The Dispose(true) call has already released everything, so no finalizer run is
            // needed.
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The flag is set before any cleanup, so a repeated call made during cleanup
                // returns immediately.
                _disposed = true;

                if (disposing)
                {
                    // Cascade down to the fields and dispose each of them.
                    foreach (var field in this.Fields)
                    {
                        field.Dispose();
                    }

                    // The collection is emptied after every field is disposed, so it never holds
                    // disposed fields.
                    this.Fields.Clear();

                    // Dispose of all and any connections this input instance may have.
                    if (this.HasConnection)
                    {
                        this.Connection.Dispose();
                    }

                    // Releases the reference to the owning block; the chaining methods below call
                    // SourceBlock.SetDirty and so expect it to be set.
                    this.SourceBlock = null;
                }
            }
        }


        /// <summary>
        /// Passing -1 to InsertFieldAt means append at the end.
        /// </summary>
        public Input AppendField(Field field, string name = null)
        {
            return this.InsertFieldAt(-1, field, name);
        }


        /// <summary>
        /// A null field is ignored: nothing changes, the block is not marked dirty, and the input
        /// is still returned. Without a name, the field's name is cleared and it is added or
        /// inserted directly. With a name, the throwing variants are used so that names stay unique
        /// within this input. An index of -1 appends; any other index goes to Insert.
        /// </summary>
        public Input InsertFieldAt(int index, Field field, string name = null)
        {
            if (field != null)
            {
                if (string.IsNullOrEmpty(name))
                {
                    // Clears any name the field already carried, so an unnamed insert keeps no
                    // earlier name.
                    field.Name = null;

                    if (index == -1)
                    {
                        this.Fields.Add(field);
                    }
                    else
                    {
                        this.Fields.Insert(index, field);
                    }
                }
                else
                {
                    field.Name = name;

                    if (index == -1)
                    {
                        this.Fields.AddOrThrowIfNameExists(field);
                    }
                    else
                    {
                        this.Fields.InsertAtOrThrowIfNameExists(index, field);
                    }
                }

                // Runs only after the insert succeeds, so if a duplicate name throws, the field is
                // never bound and the block is not marked dirty.
                field.SetSourceBlock(this.SourceBlock);

                this.SourceBlock.SetDirty();
            }

            // Enables fields to be chained together for ease of initialisation.
            return this;
        }


        public Input AppendField(string text, string name = null)
        {
            // A plain string becomes a label field.
            var field = new FieldLabel(text);
            return this.InsertFieldAt(-1, field, name);
        }

        public Input AppendField(string text, bool bold, string name = null)
        {
            var field = new FieldLabel(text, bold, null);
            return this.InsertFieldAt(-1, field, name);
        }


        /// <summary>
        /// Same as AppendField(text, name); both produce a FieldLabel.
        /// </summary>
        public Input AppendFieldLabel(string text, string name = null)
        {
            return this.AppendField(text, name);
        }

        public Input AppendFieldLabel(string text, bool bold, string name = null)
        {
            return this.AppendField(text, bold, name);
        }


        public Input AppendFieldLabelSerializable(string text, string name = null)
        {
            // Goes through AppendField(Field, string) and therefore reaches InsertFieldAt at index
            // -1, like the other helpers.
            var field = new FieldLabelSerializable(text);
            return this.AppendField(field, name);
        }


        public Input AppendFieldColour(string name = null)
        {
            var field = new FieldColour();
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldColour(string defaultValue, string name = null)
        {
            var field = new FieldColour(defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldDate(string defaultValue, string name = null)
        {
            var field = new FieldDate(defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldDateTime(string defaultValue, string name = null)
        {
            var field = new FieldDateTime(defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldTime(string defaultValue, string name = null, string format = null)
        {
            var field = new FieldTime(defaultValue, format);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldCheckbox(string name = null)
        {
            // Defaults the checkbox to unchecked.
            return this.AppendFieldCheckbox(false, name);
        }


        public Input AppendFieldCheckbox(bool defaultValue, string name = null)
        {
            var field = new FieldCheckbox(defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldPath(string data, double width, double height, string name = null)
        {
            var field = new FieldPath(data, width, height);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldPath(string data, double width, double height, double viewboxWidth, double viewboxHeight,
            string name = null)
        {
            var field = new FieldPath(data, width, height, viewboxWidth, viewboxHeight);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldDropdown(string[] options, string name = null)
        {
            // Each option string becomes both key and value, so ["A", "B"] gives {A: A, B: B}.
            // Duplicate strings make ToDictionary throw an ArgumentException, and a null array
            // throws an ArgumentNullException.
            return this.AppendFieldDropdown(options.ToDictionary(option => option), name);
        }


        public Input AppendFieldDropdown(string[] options, string defaultValue, string name = null)
        {
            return this.AppendFieldDropdown(options.ToDictionary(option => option), defaultValue, name);
        }


        public Input AppendFieldDropdown(IDictionary<string, string> options, string name = null)
        {
            var field = new FieldDropdown(options);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldDropdown(IDictionary<string, string> options, string defaultValue, string name = null)
        {
            var field = new FieldDropdown(options, defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }

        public Input AppendFieldLinkDropdown(string[] options, string name = null)
        {
            return this.AppendFieldLinkDropdown(options.ToDictionary(option => option), name);
        }


        public Input AppendFieldLinkDropdown(string[] options, string defaultValue, string name = null)
        {
            return this.AppendFieldLinkDropdown(options.ToDictionary(option => option), defaultValue, name);
        }


        public Input AppendFieldLinkDropdown(IDictionary<string, string> options, string name = null)
        {
            var field = new FieldLinkDropdown(options);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldLinkDropdown(IDictionary<string, string> options, string defaultValue, string name = null)
        {
            var field = new FieldLinkDropdown(options, defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }

        public Input AppendFieldLink(string value, string name = null)
        {
            var field = new FieldLink(value);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldTextInput(string defaultValue, string name = null)
        {
            var field = new FieldTextInput(defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldMultilineTextInput(string defaultValue, string name = null)
        {
            var field = new FieldMultilineTextInput(defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldMultilineTextInput(string defaultValue, double minWidth, double minHeight, string name = null)
        {
            var field = new FieldMultilineTextInput(defaultValue, minWidth, minHeight);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldNumber(double defaultValue, string name = null)
        {
            // Formats with the invariant culture, so 1.5 becomes "1.5" whatever the current
            // culture, and is then handled by the string overload.
            return this.AppendFieldNumber(defaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture), name);
        }


        public Input AppendFieldNumber(double defaultValue, double? minimum, double? maximum, double? precision, string name = null)
        {
            // The invariant-culture string is passed as the default, with the optional minimum,
            // maximum and precision forwarded unchanged.
            var field = new FieldNumber(defaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                minimum, maximum, precision);
            return this.InsertFieldAt(-1, field, name);
        }

        public Input AppendFieldNumber(string defaultValue, string name = null)
        {
            var field = new FieldNumber(defaultValue);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldImage(string imageName, double width, double height, string altText, string name = null)
        {
            var field = new FieldImage(imageName, width, height, altText);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldVariable(string variableName, string name = null)
        {
            var field = new FieldVariable(variableName);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input AppendFieldVariable(string variableName, string variableType, string name = null)
        {
            var field = new FieldVariable(variableName, variableType);
            return this.InsertFieldAt(-1, field, name);
        }


        public Input RemoveField(string name)
        {
            // SetDirty is called unconditionally after Remove, whatever Remove did with the name.
            this.Fields.Remove(name);
            this.SourceBlock.SetDirty();

            return this;
        }


        public Input SetVisible(bool visible)
        {
            // Like SetAlign below, this records the value, marks the block dirty so it is redrawn,
            // and returns the input for chaining.
            IsVisible = visible;
            this.SourceBlock.SetDirty();

            return this;
        }


        public Input SetAlign(FieldAlignment align)
        {
            Align = align;
            this.SourceBlock.SetDirty();

            return this;
        }


        public Input SetCheck(params string[] check)
        {
            // Inputs without a connection cannot carry a check, so this throws instead of silently
            // ignoring the call.
            if (Connection == null)
            {
                throw new BlockException("This input does not have a connection.");
            }

            // The given strings are handed to the connection unchanged; the input stores none
            // itself.
            Connection.SetCheck(check);
            this.SourceBlock.SetDirty();

            return this;
        }


        public string[] GetCheck()
        {
            if (Connection == null)
            {
                throw new BlockException("This input does not have a connection.");
            }

            return Connection.GetCheck();
        }

        public virtual bool CanSerialize()
        {
            // Both conditions are needed: an unnamed input could not be identified in the written
            // name attribute, and an input that is not connected has no target block to write.
            return !string.IsNullOrEmpty(Name) && this.IsConnected();
        }

        public virtual void ToXml(XmlTextWriter writer, bool ignoreID = false)
        {
            // <value> and <statement> share similar xml structure
            // The only difference comes from the Name function, which returns different child element name
            writer.WriteStartElement(XmlElementName);
            // Name is written as-is; CanSerialize is the check for a non-empty name.
            writer.WriteAttributeString("name", Name);
            // With nothing attached, the null-conditional chain skips the child, and the element
            // is closed empty; ignoreID is forwarded to the target block.
            Connection?.TargetBlock?.ToXml(writer, false, ignoreID, false);
            writer.WriteEndElement();
        }

    }


    /// <summary>
    /// A statement input writes "statement" instead of "value" and creates a
    /// StatementInputConnection on the owning block.
    /// </summary>
    public class StatementInput : Input
    {
        protected override string XmlElementName
        {
            get { return "statement"; }
        }


        public StatementInput(Block sourceBlock, string name) : base(sourceBlock, name)
        {
            // This check runs after the base constructor has already stored the name and created
            // the field collection.
            name.ThrowIfNullOrEmpty("name");

            this.Connection = new StatementInputConnection(sourceBlock);
        }
    }


    /// <summary>
    /// A value input keeps the base "value" element name and attaches an InputValueConnection.
    /// </summary>
    public class ValueInput : Input
    {
        public ValueInput(Block sourceBlock, string name) : base(sourceBlock, name)
        {
            name.ThrowIfNullOrEmpty("name");

            this.Connection = new InputValueConnection(sourceBlock);
        }
    }
}
