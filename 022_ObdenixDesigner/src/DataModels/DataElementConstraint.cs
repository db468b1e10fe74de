using System;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Limits the values a scalar data element or a function parameter may take.
    /// </summary>
    public abstract class DataElementConstraint : ICloneable, System.ComponentModel.INotifyPropertyChanged
    {
        private ConstraintType _type;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ConstraintType Type
        {
            get => _type;
            set
            {
                if (_type != value)
                {
                    _type = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Type)));
                }
            }
        }

        public abstract object Clone();
    }

    /// <summary>
    /// How a string constraint limits its values: not at all, to a list of values, or by a
    /// regular expression.
    /// </summary>
    public enum ConstraintSingleVariableType
    {
        None,
        Values,
        Regex
    }
}
