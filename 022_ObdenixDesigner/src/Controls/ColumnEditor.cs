/*
 * Combo box that lists the columns of the list element named by a data source binding. The source
 * string comes from the Source dependency property, whose change callback rebuilds the list, or
 * else from a Source property that reflection finds on the bound object. BoundedObject is set to
 * the DataContext when the template is applied and raises BoundedObjectChanged when it changes.
 * Element lookup uses the main window's current package.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;


using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    class ColumnEditor : ComboBox
    {
        /// <summary>
        /// Raised from the property-changed callback each time BoundedObject takes a new value.
        /// </summary>
        public event EventHandler BoundedObjectChanged;

        /// <summary>
        /// Registered as inheritable, so elements below this one in the tree can pick up the value
        /// set here.
        /// </summary>
        public static readonly DependencyProperty BoundedObjectProperty = DependencyProperty.Register(
            "BoundedObject",
            typeof(object),
            typeof(ColumnEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits,
                BoundedObjectPropertyChangedCallback)
        );

        public object BoundedObject
        {
            get => GetValue(BoundedObjectProperty);
            set => SetValue(BoundedObjectProperty, value);
        }

        private static void BoundedObjectPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ColumnEditor o)
            {
                o.BoundedObjectChanged?.Invoke(o, EventArgs.Empty);
            }
        }

        public string Source
        {
            get => (string) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(string), typeof(ColumnEditor),
            new FrameworkPropertyMetadata(string.Empty, SourcePropertyChangedCallback)
         );

        private static void SourcePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ColumnEditor o)
            {
                // The new value is used as the source directly. A null value makes
                // CreateItemsSource fall back to the bound object's Source property.
                o.UpdateColumns(e.NewValue?.ToString());
            }
        }

        public void UpdateColumns()
        {
            // Forces the list to be replaced even when the columns are unchanged.
            UpdateColumns(Source, true);
        }

        private void UpdateColumns(string source, bool forceUpdate = false)
        {
            var itemSource = 
                CreateItemsSource(source);

            // While the shared RefreshingDataSourceValue flag is set, the newly built source is
            // dropped and the current list stays.
            if (!ObjectContext.Get<bool>("RefreshingDataSourceValue"))
            {
                // The list is replaced when forced, when either side is null, or when the names
                // differ in content or order. For example, a current list of [A,B] is kept against
                // a new [A,B] but replaced by [B,A].
                if (forceUpdate || itemSource == null || ItemsSource == null || 
                    !ItemsSource.Cast<object>().SequenceEqual(itemSource.Cast<object>()))
                {
                    ItemsSource = itemSource;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // BoundedObject has to be set before CreateItemsSource runs, because that method
            // returns null while BoundedObject is null.
            BoundedObject = DataContext;
            ItemsSource = CreateItemsSource();
        }

        protected IEnumerable CreateItemsSource(string datasource = null)
        {
            if (BoundedObject == null)
            {
                return null;
            }

            // A non-string value, or a bound object without a Source property, yields no columns.
            var pValue = datasource ?? BoundedObject.GetType().GetProperty("Source")?.GetValue(BoundedObject);

            var project = MainWindow.Current.ViewModel.Package;
            if (project != null && (pValue as string).IsNotNullOrEmpty())
            {
                // Only the element name from the parsed binding is used to find the list element.
                var pInfo = DesignerBinding.Parse(pValue as string, false);
                var listElementInfo = project.Data.Elements[pInfo?.ElementName] as ListElementInfo;
                if (listElementInfo == null)
                {
                    return null;
                }

                // The projection is lazy, so the names reflect the column list at the time the
                // combo box enumerates it.
                return listElementInfo.Columns.Select(c => c.ElementName);
            }

            return null;
        }
    }
}
