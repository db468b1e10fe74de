using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A field that holds a variable name.
    /// Depending on the <see cref="Workspace.VariableModel">Workspace.VariableModel</see> implementation, the type of the variables
    /// can be limit to no, one, or several valid types.
    /// </summary>
    [TypeName("field_variable")]
    public class FieldVariable : Field<FlatComboBox>, ISupportSerialization
    {
        /// <summary>
        /// Null means any type the workspace knows is allowed.
        /// </summary>
        private string[] _variableTypes;
        private Variable _variable;
        private string _defaultType;
        /// <summary>
        /// This name is used until a variable is resolved or created.
        /// </summary>
        private readonly string _defaultVariableName;

        private bool _disposed;
        /// <summary>
        /// Set after the first selection change; from then on SetValue is called with true and
        /// GetValidator returns null.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Creates a new FieldVariable.
        /// </summary>
        /// <param name="variableName">The initial name of the desired variable.</param>
        public FieldVariable(string variableName)
            : this(variableName, null, null, null)
        { }

        /// <summary>
        /// Creates a new FieldVariable.
        /// </summary>
        /// <param name="variableName">The initial name of the desired variable.</param>
        /// <param name="variableType">Only variables of this type will be allowed.</param>
        public FieldVariable(string variableName, string variableType)
            : this(variableName, variableType == null ? null : new[] { variableType }, variableType, null) { }

        /// <summary>
        /// Creates a new FieldVariable.
        /// </summary>
        /// <param name="variableName">The initial name of the desired variable.</param>
        /// <param name="variableTypes">Limit the variable type to these.</param>
        /// <param name="defaultType">The default type if a new variable is created.</param>
        public FieldVariable(string variableName, string[] variableTypes, string defaultType)
            : this(variableName, variableTypes, defaultType, null)
        { }

        /// <summary>
        /// Creates a new FieldVariable.
        /// </summary>
        /// <param name="variableName">The initial name of the desired variable.</param>
        /// <param name="variableTypes">Optional types that the variable must have.</param>
        /// <param name="defaultType">Optional default type, or null if not available.</param>
        /// <param name="validator">A validation function.</param>
        public FieldVariable(string variableName, string[] variableTypes, string defaultType, Validator validator)
        {
            // The types are checked before the control exists, so an invalid default type throws
            // early.
            _defaultVariableName = variableName;
            SetTypes(variableTypes, defaultType);
            SetValidator(validator);

            var control = new FlatComboBox
            {
                DisplayMemberPath = "Key",
                SelectedValuePath = "Value",
                Cursor = Cursors.Arrow
            };

            Initialize(control);
            control.SelectionChanged += OnControlSelectionChanged;
            control.DropDownOpened += OnControlDropDownOpened;
        }

        /// <summary>
        /// Do any Field specific cleanup here.
        /// <see cref="Field.Dispose()">Field.Dispose()</see> is the only function
        /// calling this, and so it follows Microsoft's Disposable Pattern.
        /// See <see href="https://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx">MSDN</see>
        /// for more information about implementing IDisposable and the Disposable Pattern.
        /// </summary>
        /// <param name="disposing"><code>true</code> if called from <see cref="Field.Dispose()">Field.Dispose()</see>.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;

                // The variable is removed from the workspace only if no other block still uses it.
                if (disposing) // to not free managed resources when called from elsewhere.
                {
                    if (Control != null)
                        Control.SelectionChanged -= OnControlSelectionChanged;

                    if (_variable != null)
                    {
                        try
                        {
                            // Insertion-marker blocks are previews and must not remove workspace
                            // variables.
                            if (!SourceBlock.IsInsertionMarker)
                            {
                                VariableCollection lifetime = SourceBlock.Workspace.GetUsedVariables(true);
                                if (lifetime != null && !lifetime.ContainsID(_variable.ID))
                                    SourceBlock.Workspace.RemoveVariable(_variable);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged and swallowed so the rest of disposal still runs.
                            LogHelper.Error(ex);
                        }

                        _variable = null;
                    }
                }
            }

            base.Dispose(disposing);
        }

        private void SetTypes(string[] variableTypes, string defaultType)
        {
            // A null default type becomes an empty string, so it only passes the check below if
            // the list contains "".
            defaultType = defaultType ?? string.Empty;

            // An empty list is treated the same as no restriction.
            if (variableTypes == null || variableTypes.Length == 0)
            {
                variableTypes = null;
            }
            else if (!variableTypes.Any(t => t == defaultType))
            {
                throw new BlockException("Invalid default type '" + defaultType + "' in the definition of a FieldVariable.");
            }

            _defaultType = defaultType;
            _variableTypes = variableTypes;
        }

        /// <summary>
        /// Update the field before its rendered.
        /// </summary>
        public override void UpdateBeforeRender()
        {
            Control.ArrowBrush = new SolidColorBrush(SourceBlock.GetTertiaryColour());
            Control.Background = new SolidColorBrush(SourceBlock.GetSecondaryColour());

            // The variable is created lazily because SourceBlock.Workspace is only used from here
            // on, not in the constructor.
            if (_variable == null)
            {
                // Create a variable if one wasn't set.
                _variable = VariableHelper.GetOrCreateVariable(SourceBlock.Workspace, null, _defaultVariableName, _defaultType, false);
                Control.ItemsSource = CreateOptions();
                // The options must be set before the value, because selecting by ID needs that ID
                // in the item list.
                SetValue(_variable.ID, false);
            }
            else
            {
                Control.ItemsSource = CreateOptions();
            }
        }

        /// <summary>
        /// Returns the ID of the selected variable, or the default variable name if no variable is set yet.
        /// </summary>
        /// <returns>The current value.</returns>
        public override object GetValue()
        {
            if (_variable == null)
                return _defaultVariableName;

            return base.GetValue();
        }

        /// <summary>
        /// Returns the type of the variable that this field holds.
        /// </summary>
        public override string GetVariableType()
        {
            if (_variable == null)
                return _defaultType;

            return _variable.Type;
        }

        /// <summary>
        /// Gets the validator function for the field.
        /// </summary>
        public override Validator GetValidator()
        {
            // Returns null before a variable exists or after the first user selection, so the
            // validator only applies to the first value set in between.
            if (_variable == null || _initialized)
                return null;

            return base.GetValidator();
        }

        private OptionList CreateOptions()
        {
            List<Variable> variables = new List<Variable>();
            foreach (var type in GetVariableTypes())
            {
                VariableCollection col = SourceBlock.Workspace.GetVariablesOfType(type);
                variables.AddRange(col);
            }
            // Variables are gathered from several types and sorted together.
            variables.Sort(new VariableComparer());

            OptionList options = new OptionList();
            foreach (Variable v in variables)
            {
                options.Add(v.Name, v.ID);
            }

            // Rename and delete entries appear only when the current value resolves to an existing
            // variable. The delete label shows its name.
            if (options.Count > 0)
            {
                string id = GetValue() as string;
                // IsNotNullOrEmpty already rejects null, so the null test is only a shortcut.
                if (id != null && id.IsNotNullOrEmpty())
                {
                    Variable var = SourceBlock.Workspace.GetVariableByID(id);
                    string name = var?.Name;
                    if (name != null)
                    {
                        options.Add("Rename variable...", Constants.VariableRenameID);
                        options.Add("Delete the '" + name + "' variable", Constants.VariableDeleteID);
                    }
                }
            }

            return options;
        }

        /// <summary>
        /// Validates and sets the new value.
        /// The value is first checked to be a valid variable name.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <returns>The valid variable name.</returns>
        protected override object ValidateType(object newValue)
        {
            var s = newValue as string;

            if (s.IsNullOrEmpty())
                return null;

            // The lookup is by the given string with no default name or type, so an unknown ID is
            // rejected instead of created.
            Variable v = VariableHelper.GetVariable(SourceBlock.Workspace, s, null, null);
            if (v == null)
                return null;

            if (!IsTypeAllowed(v.Type))
                return null;

            return s;
        }

        private bool IsTypeAllowed(string type)
        {
            var types = GetVariableTypes();

            if (types == null || types.Length == 0)
                return true;

            foreach (string t in types)
            {
                if (t == type)
                    return true;
            }

            return false;
        }

        private string[] GetVariableTypes()
        {
            if (_variableTypes == null || _variableTypes.Length == 0)
                return SourceBlock.Workspace.GetVariableTypes().ToArray();

            return _variableTypes;
        }

        /// <summary>
        /// Check whether we're referencing any variables.
        /// </summary>
        public override bool ReferencesVariables()
        {
            return true;
        }

        /// <summary>
        /// Update the field based on a change in the underlying variable state.
        /// </summary>
        /// <param name="variable">The variable being updated.</param>
        public override void UpdateVariable(Variable variable)
        {
            Control.ItemsSource = CreateOptions();
            // The variable's ID is set again so the combo box reselects it after the item list is
            // rebuilt.
            SetValue(variable.ID, true);
            SetContentChange();
        }

        /// <summary>
        /// Called when property <see cref="Field.Control">Field.Control</see> should be set.
        /// The property <see cref="Field.Control">Field.Control</see> simply returns
        /// the control that was passed to this function.
        /// Use this to update the control contents based on the field value.
        /// </summary>
        /// <param name="newValue">The new value (derived from <see cref="ValidateType(object)">ValidateType()</see>).</param>
        protected override void HandleValueUpdate(object newValue)
        {
            // Resolving runs on every update, so _variable follows the value; the default name and
            // type are passed as fallbacks.
            _variable = VariableHelper.GetVariable(SourceBlock.Workspace, newValue as string, _defaultVariableName, _defaultType);

            if (Control.Items.Count == 0)
                Control.ItemsSource = CreateOptions();

            // A non-string value picks the first option.
            if (newValue is string s)
                Control.SelectedValue = s;
            else
                Control.SelectedIndex = 0;
        }

        /// <summary>
        /// Called when the validation fails.
        /// Typically this happens when the serialized XML text was not valid.
        /// Overriders should make the visuals appear "as if" the input is invalid,
        /// like coloring the text black and/or selecting it.
        /// </summary>
        protected override void HandleInvalidValue(object invalidValue)
        {
            Control.SelectedIndex = 0;
        }

        /// <summary>
        /// The list is rebuilt each time it opens, so renames and new variables appear.
        /// </summary>
        private void OnControlDropDownOpened(object sender, EventArgs e)
        {
            Control.ItemsSource = CreateOptions();
        }

        /// <summary>
        /// Called whenever <code>Control</code> has its text set via an UI interaction.
        /// </summary>
        protected virtual async void OnControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are KeyValuePairs from OptionList: the key is the display name and the value
            // is the ID.
            string id = e.AddedItems.Count > 0 ? ((KeyValuePair<string, string>) e.AddedItems[0]).Value : null;
            string oldVariableID = e.RemovedItems.Count > 0 ? ((KeyValuePair<string, string>) e.RemovedItems[0]).Value : null;

            // If rename succeeds, the variable update refreshes the field, so the method returns
            // here. Otherwise the previous selection is restored.
            if (id == Constants.VariableRenameID)
            {
                if (VariableHelper.RenameVariable(SourceBlock.Workspace, _variable))
                {
                    return;
                }
                else
                {
                    id = oldVariableID;
                }
            }

            if (id == Constants.VariableDeleteID)
            {
                // The await hands control back to the UI thread, so the selection can change again
                // before this resumes.
                if (await VariableHelper.RemoveVariableAsync(SourceBlock.Workspace, _variable))
                {
                    return;
                }
                else
                {
                    id = oldVariableID;
                }
            }

            // The first selection is set with false, later ones with true.
            SetValue(id, _initialized);
            SetContentChange();

            _initialized = true;
        }

        /// <summary>
        /// Gets the default text that should be displayed in the gear-ified version of the outer block.
        /// </summary>
        /// <returns>Text to display on gear.</returns>
        protected override string GetTextOverride()
        {
            if (_variable != null)
                return _variable.Name;
            return "?";
        }

        /// <summary>
        /// Deserializes this field from an XML string
        /// </summary>
        public override void FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("field");
            Name = element.AttributeValueOrDefault("name");
            var id = element.AttributeValueOrDefault("id");
            var name = element.Value;
            var varType = element.AttributeValueOrDefault("variabletype");

            // The variable is looked up by ID, or created from the element's name and type if it
            // is not found.
            Variable v = VariableHelper.GetOrCreateVariable(SourceBlock.Workspace, id, name, varType, false);

            // A stored type that differs from the existing variable's type means the XML is
            // inconsistent, so loading stops.
            if (varType != null && varType != v.Type)
                throw new BlockException($"Serialized variable type with id '{v.ID}' had type '{v.Type}', and does not match variable field that references it: {element.ToString()}");

            _variable = v;
            SetValue(v.ID, false);
        }

        /// <summary>
        /// Write the XML attributes.
        /// </summary>
        protected override void WriteXmlAttributes(System.Xml.XmlTextWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // Serialising requires a resolved variable; the ID and name are both written so
            // FromXml can find the variable again or recreate it.
            writer.WriteAttributeString("id", _variable.ID);

            if (_variable.Type.IsNotNullOrEmpty())
                writer.WriteAttributeString("variabletype", _variable.Type);
        }

        /// <summary>
        /// Write the XML data for this field.
        /// </summary>
        protected override void WriteXmlValue(System.Xml.XmlTextWriter writer)
        {
            writer.WriteValue(_variable.Name);
        }
    }
}
