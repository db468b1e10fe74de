/*
 * Shows an icon given as a XAML fragment in MainIcon by parsing it into a Viewbox that becomes the
 * only child of the template's MainGrid. The icon is built from UpdateVisual and, once the
 * inherited TemplateApplied is true, again on each MainIcon change. InitializeTemplate has to set
 * MainGrid before either runs, because SetXaml uses it.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixIcon : ObdenixControl<ObdenixIcon>
    {
        /// <summary>
        /// Identifies the <see cref="MainIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MainIconProperty =
            DependencyProperty.Register("MainIcon", typeof(string), typeof(ObdenixIcon), new PropertyMetadata(string.Empty, OnTextPropertyChanged));

        public ObdenixIcon()
        {
            DefaultStyleKey = typeof(ObdenixIcon);
        }

        protected ExtendedGrid MainGrid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the XAML markup of the icon.
        /// </summary>
        [Category(CommonCategory.Icon)]
        public string MainIcon
        {
            get => (string)GetValue(MainIconProperty);
            set => SetValue(MainIconProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixIcon)d).OnIconChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnIconChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                SetXaml(newValue);
            }
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            MainGrid = GetTemplateChild("MainGrid") as ExtendedGrid;
        }

        protected override void UpdateVisual() 
        { 
            base.UpdateVisual();

            // A blank MainIcon skips rebuilding, so MainGrid keeps what it already shows.
            if (String.IsNullOrWhiteSpace(MainIcon)) return;

            SetXaml(MainIcon);
        }

        /// <summary>
        /// The wrapping Viewbox declares the WPF presentation namespace so unprefixed elements in
        /// the fragment parse, and it scales the icon to the grid. A parse error is logged and
        /// keeps the current icon, because the grid is cleared only after parsing succeeds.
        /// </summary>
        private void SetXaml(string xaml)
        {
            string xmlwrap = "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + xaml + "</Viewbox>";

            Viewbox viewbox = null;
            try
            {
                viewbox = (Viewbox)System.Windows.Markup.XamlReader.Parse(xmlwrap);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return;
            }

            // Row and column 0 place the icon in MainGrid's first cell.
            Grid.SetColumn(viewbox, 0);
            Grid.SetRow(viewbox, 0);
            MainGrid.Children.Clear();
            MainGrid.Children.Add(viewbox);
        }

    }
}
