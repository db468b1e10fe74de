/*
 * A content frame whose DataContext is the item at SourceIndex of the data element named by
 * Source, bound with a path such as "Orders[2]". UpdateSource, run from UpdateVisual and from
 * Source or SourceIndex changes after the template is applied, removes the old binding and list
 * subscriptions, binds again and subscribes to the new list so that any list or item-collection
 * change re-evaluates the binding. Event scripts are attached to logical descendants under
 * "default" after the visual is built, and under the selected template's name after a data item is
 * rendered. TryGetTemplateControl finds a descendant by its name.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixTile : ObdenixShadowFrame
    {
        #region Dependency properties

        /// <summary>
        /// Source is a data element name, used both as the binding path prefix and in the
        /// GetDataElement lookup.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(string), typeof(ObdenixTile), new PropertyMetadata(null, OnSourcePropertyChanged));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTile)d).OnSourceChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnSourceChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateSource(newValue, SourceIndex, true);
            }
        }


        #endregion Dependency properties

        #region Dependency properties

        /// <summary>
        /// Negative indexes are clamped to 0 in UpdateSource; larger indexes are passed into the
        /// binding path unchecked.
        /// </summary>
        public static readonly DependencyProperty SourceIndexProperty = DependencyProperty.Register(
            "SourceIndex", typeof(int), typeof(ObdenixTile), new PropertyMetadata(0, OnSourceIndexPropertyChanged));

        public int SourceIndex
        {
            get { return (int)GetValue(SourceIndexProperty); }
            set { SetValue(SourceIndexProperty, value); }
        }

        private static void OnSourceIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTile)d).OnSourceIndexChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnSourceIndexChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                UpdateSource(Source, newValue, true);
            }
        }

        #endregion Dependency properties

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            if (Content != null)
            {
                var ctx = ContainingScreenView.Context;
                int elemCounter = 0;
                // An unnamed tile gets a new dash-free Guid on every call, and the counter gives
                // each descendant a distinct suffix in traversal order: 0, 1, 2 and so on.
                var controlName = this.Name.IsNullOrEmpty() ? Guid.NewGuid().ToString().Replace("-", string.Empty) : this.Name;
                foreach (var descendent in (Content as DependencyObject).GetDescendentsInLogicalTreeBasedOn<FrameworkElement>())
                {
                    EventScriptsHelper.AttachEventScripts(ctx, descendent, "default", controlName, $"ObdenixCtrl19JB72CI{elemCounter++}");
                }
            }

            // UpdateVisual passes false, so the template selector is reset only when Source or
            // SourceIndex changes.
            UpdateSource(this.Source, this.SourceIndex, false);
        }

        protected virtual void UpdateSource(string source, int sourceIndex, bool updateContentTemplateSelector)
        {
            // We work with ObjectElements as data types.
            BindingOperations.ClearBinding(this, DataContextProperty);

            // The old list is unsubscribed first, so a list that has been replaced no longer
            // triggers rebinding.
            if (subscribedList != null)
            {
                subscribedList.PropertyChanged -= OnSourcePropertyChanged;
                subscribedList.Items.CollectionChanged -= OnSourceCollectionChanged;
                subscribedList = null;
            }

            if (!string.IsNullOrWhiteSpace(source))
            {
                if (sourceIndex < 0)
                {
                    sourceIndex = 0;
                }

                // Setting the selector to null and back makes WPF select the template again for
                // the current content.
                if (updateContentTemplateSelector && ContentTemplateSelector != null)
                {
                    // There should be a way on how to trigger a re-rendering of the current content by simply hitting "invalidate".
                    // Testing shows that this isn't enough. Reset the DelegateSelector and then set it. Ugly, but functioning workaround.
                    var cts = ContentTemplateSelector;
                    ContentTemplateSelector = null;
                    ContentTemplateSelector = cts;
                }

                SetSourceBinding(source, sourceIndex);

                // A data element that is not a list gets the binding but no change subscriptions.
                var dataPoint = RuntimePage.Current.ViewerEngine.Obdenix.Data.GetDataElement(source);
                if (dataPoint is ListElement le)
                {
                    // The handlers are added each time this runs; those on the previous list are
                    // removed above, so only the current list stays registered.
                    le.PropertyChanged += OnSourcePropertyChanged;
                    le.Items.CollectionChanged += OnSourceCollectionChanged;
                    subscribedList = le;
                }
            }
            else
            {
                // With a blank Source the binding is already cleared, so DataContext is simply
                // emptied.
                DataContext = null;
            }
        }

        private ListElement subscribedList;

        /// <summary>
        /// Any property change on the list, whatever its name, rebuilds the binding.
        /// </summary>
        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetSourceBinding(Source, SourceIndex);
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetSourceBinding(Source, SourceIndex);
        }

        private void SetSourceBinding(string source, int sourceIndex)
        {
            // For example, Source "Orders" and index 2 give the path "Orders[2]", resolved against
            // the data context the tile inherits.
            var binding = new Binding($"{source}[{sourceIndex}]")
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
            };

            // Setting the binding replaces the previous one, and the UpdateTarget call that
            // follows pushes the current item into DataContext at once.
            BindingOperations.SetBinding(this, DataContextProperty, binding);

            // Force update.
            BindingOperations.GetBindingExpression(this, DataContextProperty).UpdateTarget();
        }

        /// <summary>
        /// Runs only when DataContext holds an ObjectElement; any exception during script
        /// attachment is logged and not rethrown.
        /// </summary>
        protected virtual void OnAfterDataItemRendered()
        {
            try
            {
                if (DataContext is ObjectElement oe)
                {
                    var ctx = ContainingScreenView.Context;
                    int elemCounter = 0;
                    var controlName = this.Name.IsNullOrEmpty() ? Guid.NewGuid().ToString().Replace("-", string.Empty) : this.Name;
                    // Scripts are looked up under the chosen template's name in lower case, or
                    // "default" when no ObdenixTemplateSelector has picked one.
                    var templateName = ((ContentTemplateSelector as ObdenixTemplateSelector)?.SelectedTemplateName ?? "default").ToLowerInvariant();
                    // Unlike UpdateVisual, the walk starts at the tile itself rather than at its
                    // Content.
                    foreach (var descendent in this.GetDescendentsInLogicalTreeBasedOn<FrameworkElement>())
                    {
                        EventScriptsHelper.AttachEventScripts(ctx, descendent, templateName, controlName, $"ObdenixCtrl19JB72CI{elemCounter++}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Finds a descendant by its Obdenix name, or by its element Name when it has no Obdenix
        /// name. Names that start with "___pb_1872__" are never matched.
        /// </summary>
        public virtual bool TryGetTemplateControl(string name, out FrameworkElement control)
        {
            // Elements with blank names are skipped; the comparison is exact and case-sensitive,
            // and the first match in traversal order wins.
            foreach (var c in this.GetDescendentsInLogicalTreeBasedOn<FrameworkElement>().Where(c => GetSpecialNameOrDefault(c).IsNotNullOrWhiteSpace()))
            {
                var cname = GetSpecialNameOrDefault(c);
                if (!cname.StartsWith("___pb_1872__") && cname == name)
                {
                    control = c;
                    return true;
                }
            }

            control = null;
            return false;
        }

        private string GetSpecialNameOrDefault(FrameworkElement element)
        {
            if (element != null)
            {
                // The Obdenix name takes precedence over the element's Name.
                return ObdenixXaml.GetName(element) ?? element.Name ?? string.Empty;
            }

            return string.Empty;
        }
    }
}
