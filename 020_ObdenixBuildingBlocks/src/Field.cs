using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Base of every field on a block input: it holds a value, shows it in a WPF control and reads
    /// and writes it as a "field" XML element. Setting a value runs ValidateType, then the
    /// validator; a null result counts as invalid and goes to HandleInvalidValue.
    /// </summary>
    public abstract class Field : INamedItem, IDisposable
    {
        private object _value;
        private Validator _validator;

        public string Name { get; set; }

        public Block SourceBlock { get; private set; }

        public FrameworkElement Control { get; private set; }

        public FieldVAlignment VAlignment { get; private set; } = FieldVAlignment.CentreAroundSpecialElements;

        /// <summary>
        /// Keeps leading, trailing and repeated spaces of the text.
        /// </summary>
        public bool PreserveSpaces { get; set; }

        protected void Initialize(FrameworkElement control, object value = null, Validator validator = null)
        {
            Control = control;
            // Rows find a field by its control's Tag.
            control.Tag = this;
            _validator = validator;

            if (value != null)
            {
                SetValue(value, false);
            }
        }

        public void SetSourceBlock(Block block)
        {
            SourceBlock = block;
        }

        public void SetVAligment(FieldVAlignment alignment)
        {
            VAlignment = alignment;
        }

        public void SetValidator(Validator validator)
        {
            _validator = validator;
        }

        public virtual Validator GetValidator()
        {
            return _validator;
        }

        public virtual object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// A null value is ignored. An unchanged value only updates the control; a changed one
        /// raises a field change event when raiseChangedEvent is set and the field sits on a block.
        /// </summary>
        public void SetValue(object newValue, bool raiseChangedEvent = true)
        {
            if (newValue == null)
            {
                return;
            }

            var validValue = ValidateType(newValue);

            var validator = GetValidator();
            if (validValue != null && validator != null)
            {
                validValue = validator(this, validValue);
            }

            if (validValue == null)
            {
                HandleInvalidValue(newValue);
                return;
            }

            var oldValue = _value;
            _value = validValue;

            HandleValueUpdate(validValue);

            if (raiseChangedEvent && SourceBlock != null && !Equals(oldValue, validValue))
            {
                Blockx.Events.RaiseBlockChangedEvent(SourceBlock, EventIDs.Field, oldValue, validValue);
            }
        }

        /// <summary>
        /// Returns the value to store, or null when the value has the wrong type.
        /// </summary>
        protected virtual object ValidateType(object newValue)
        {
            return newValue;
        }

        protected virtual void HandleValueUpdate(object newValue)
        {
        }

        protected virtual void HandleInvalidValue(object invalidValue)
        {
        }

        /// <summary>
        /// The text shown for the field, e.g. in a collapsed block's label.
        /// </summary>
        public string GetText()
        {
            return GetTextOverride() ?? Convert.ToString(GetValue(), CultureInfo.InvariantCulture) ?? string.Empty;
        }

        protected virtual string GetTextOverride()
        {
            return null;
        }

        public virtual void UpdateBeforeRender()
        {
        }

        /// <summary>
        /// A changed content can change the block's width.
        /// </summary>
        protected void SetContentChange()
        {
            SourceBlock?.UpdateAfterContentChange();
        }

        public virtual bool ReferencesVariables()
        {
            return false;
        }

        public virtual string GetVariableType()
        {
            return null;
        }

        public virtual void UpdateVariable(Variable variable)
        {
        }

        /// <summary>
        /// Only named fields that support serialization are written to and read from XML.
        /// </summary>
        public bool CanSerialize()
        {
            return this is ISupportSerialization && Name.IsNotNullOrEmpty();
        }

        public virtual void FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("field");
            SetValue(element.Value, false);
        }

        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("field");
            WriteXmlAttributes(writer);
            WriteXmlValue(writer);
            writer.WriteEndElement();
        }

        protected virtual void WriteXmlAttributes(XmlTextWriter writer)
        {
            writer.WriteAttributeString("name", Name);
        }

        protected virtual void WriteXmlValue(XmlTextWriter writer)
        {
            writer.WriteString(Convert.ToString(GetValue(), CultureInfo.InvariantCulture) ?? string.Empty);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// A field shown by a control of type T.
    /// </summary>
    public abstract class Field<T> : Field where T : FrameworkElement
    {
        public new T Control => (T)base.Control;

        protected void Initialize(T control, object value = null, Validator validator = null)
        {
            base.Initialize(control, value, validator);
        }
    }

    public class FieldCollection : NamedCollection<Field>
    {
    }

    /// <summary>
    /// Marks a field whose value is written to and read from the block XML.
    /// </summary>
    public interface ISupportSerialization
    {
    }

    /// <summary>
    /// Marks a block that is a comment; it offers no comment of its own in its context menu.
    /// </summary>
    public interface ICommentBlock
    {
    }

    /// <summary>
    /// A dialog window that saves a block's XML, handed in through
    /// Workspace.HandleSaveBlockDialogCreateFunc.
    /// </summary>
    public interface ISaveBlockDialog
    {
    }
}
