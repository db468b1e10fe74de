/*
 * A templated control that shows a list of tag strings through an ItemsControl named
 * PART_ItemsControl in its template. A Tags value can arrive before or after the template is
 * applied. The property-changed callback pushes new values into the items control once it exists,
 * and OnApplyTemplate handles values set before that. Either way, the items control's ItemsSource
 * ends up pointing at the current Tags collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public class PackageExplorerTagsViewerControl : Control
    {
        public static readonly DependencyProperty TagsProperty;

        private ItemsControl _itemsControl;

        static PackageExplorerTagsViewerControl()
        {
            // The default value is one collection instance created here, so every control that
            // never sets Tags shows that same shared instance.
            TagsProperty = DependencyProperty.Register(
                nameof(Tags),
                typeof(ObservableCollection<string>),
                typeof(PackageExplorerTagsViewerControl),
                new PropertyMetadata(new ObservableCollection<string>(), OnTagsPropertyChanged));

            // Makes WPF look up the default style, and so the template, by this control's own type
            // rather than by Control.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PackageExplorerTagsViewerControl),
                new FrameworkPropertyMetadata(typeof(PackageExplorerTagsViewerControl)));
        }

        public ObservableCollection<string> Tags
        {
            get => (ObservableCollection<string>)GetValue(TagsProperty);
            set => SetValue(TagsProperty, value);
        }

        /// <summary>
        /// Runs on every value change. A value that is not an ObservableCollection&lt;string&gt; is
        /// passed on as null, which empties the list.
        /// </summary>
        private static void OnTagsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PackageExplorerTagsViewerControl)d)
                .ApplyTags(e.NewValue as ObservableCollection<string>);
        }

        public override void OnApplyTemplate()
        {
            // The part may be missing from a custom template; then the control simply shows
            // nothing.
            _itemsControl = GetTemplateChild("PART_ItemsControl") as ItemsControl;
            if (_itemsControl != null)
            {
                // Covers a Tags value set before the template existed, when ApplyTags could not
                // yet reach the items control.
                _itemsControl.ItemsSource = Tags;
            }
        }

        /// <summary>
        /// Does nothing until OnApplyTemplate has found the items control.
        /// </summary>
        private void ApplyTags(IEnumerable<string> tags)
        {
            if (_itemsControl != null)
            {
                _itemsControl.ItemsSource = tags;
            }
        }
    }
}
