/*
 * Abstract base for chart editor user controls. Setting the PropertyInfo dependency property goes
 * through a static change callback to a virtual instance hook. By default that hook makes the new
 * info object the control's DataContext, so the editor's bindings point at it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Obdenix.Designer.DataModels;
using Clipboard = System.Windows.Clipboard;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using IDataObject = System.Windows.IDataObject;
using UserControl = System.Windows.Controls.UserControl;

namespace Obdenix.Designer.Controls
{
    public abstract class ChartEditorBase : UserControl
    {
        /// <summary>
        /// The metadata registers PropertyInfoPropertyChanged, so a change made in code, by binding
        /// or by style reaches the instance hook. The default value is null.
        /// </summary>
        public static readonly DependencyProperty PropertyInfoProperty = DependencyProperty.Register(
            "PropertyInfo", typeof(InfoObject), typeof(ChartEditorBase),
            new UIPropertyMetadata(null, PropertyInfoPropertyChanged));

        public InfoObject PropertyInfo
        {
            get => (InfoObject)GetValue(PropertyInfoProperty);
            set => SetValue(PropertyInfoProperty, value);
        }

        private static void PropertyInfoPropertyChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered on ChartEditorBase, so the sender is normally a
            // ChartEditorBase. The type check only guards the cast.
            if (!(o is ChartEditorBase userControl)) return;

            userControl.OnPropertyInfoPropertyChanged((InfoObject)e.OldValue,
                (InfoObject)e.NewValue);
        }

        /// <summary>
        /// An override that does not call the base version stops DataContext from following
        /// PropertyInfo.
        /// </summary>
        protected virtual void OnPropertyInfoPropertyChanged(InfoObject oldValue, InfoObject newValue)
        {
            UpdatePropertyInfo();
        }

        private void UpdatePropertyInfo()
        {
            // Setting PropertyInfo to null leaves the previous DataContext in place instead of
            // clearing it.
            if (PropertyInfo == null)
            {
                return;
            }

            DataContext = PropertyInfo;
        }
    }
}
