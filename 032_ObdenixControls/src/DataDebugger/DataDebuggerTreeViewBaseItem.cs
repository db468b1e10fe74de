/*
 * Base view-model for debugger tree entries. Most properties raise PropertyChanged on every
 * assignment, even when the value is unchanged. IconName, Data and Parent are plain
 * auto-properties and raise nothing. IconSource falls back to GetIconSourceUri, which this class
 * does not implement, so a subclass must override it before IconSource is read with no value set.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Controls.DataDebugger
{
    public class DataDebuggerTreeViewBaseItem : DependencyObject, INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isHighlighted;
        private string _name;
        private object _object;
        private object _iconSource;
        private string _actionIconName;

        public event PropertyChangedEventHandler PropertyChanged;

        public string IconName { get; set; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public object IconSource
        {
            get
            {
                object iconSource = _iconSource;

                // A stored value whose ToString is empty counts as unset, so an empty string also
                // triggers the fallback.
                if (iconSource == null || string.IsNullOrEmpty(iconSource.ToString()))
                {
                    iconSource = GetIconSourceUri();
                }

                return iconSource;
            }
            set
            {
                _iconSource = value;
                RaisePropertyChanged("IconSource");
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                RaisePropertyChanged("IsHighlighted");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string ActionIconName
        {
            get => _actionIconName;
            set
            {
                _actionIconName = value;
                RaisePropertyChanged("ActionIconName");
            }
        }

        public object Object
        {
            get => _object;
            set
            {
                _object = value;
                RaisePropertyChanged("Object");
            }
        }

        public string Data { get; set; }

        public DataDebuggerTreeViewNodeItem Parent { get; set; }

        public DataDebuggerTreeViewBaseItem(string name, string data)
        {
            // A null, empty or whitespace name throws ArgumentException before Data or any default
            // is set.
            Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            Data = data;

            // Sets the defaults of a synchronize action icon and an expanded node. These setters
            // raise PropertyChanged, but no handler can be attached yet.
            ActionIconName = "pb_icon_synchronize";
            IsExpanded = true;
        }

        /// <summary>
        /// Public, so code outside the class can raise a change for any name, including properties
        /// such as IconName or Data whose setters do not.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual object GetIconSourceUri()
        {
            throw new NotSupportedException();
        }
    }
}
