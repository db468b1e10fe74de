/*
 * Base class for templated item lists. The first OnApplyTemplate call runs InitializeTemplate and
 * then UpdateVisual, and later calls run neither, so subclasses set up template parts once.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    public abstract class TemplateItemsControl : ItemsControl
    {
        public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(string),
            typeof(ObdenixControl<TemplateItemsControl>), new PropertyMetadata(string.Empty));

        private ScreenView _screenView;

        /// <summary>
        /// Looks up the ScreenView ancestor on first access and caches it. If the lookup returns
        /// null, nothing is cached and the lookup runs again on the next access.
        /// </summary>
        internal ScreenView ContainingScreenView => _screenView ??= this.GetParent<ScreenView>();

        public string ID
        {
            get { return (string)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        protected bool TemplateApplied { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (!TemplateApplied)
            {
                InitializeTemplate();
                // The flag is set before UpdateVisual runs, so overrides of UpdateVisual see
                // TemplateApplied as true.
                TemplateApplied = true;

                UpdateVisual();
            }
        }

        protected virtual void InitializeTemplate()
        {
        }

        protected virtual void UpdateVisual()
        {
        }
    }
}
