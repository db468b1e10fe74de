using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The surface of a <see cref="Designer"/> (its template part "Surface"): holds the designer controls in z-order
    /// (the last is on top), placed by their margins, with the grid-line guides and an empty-state image above them.
    /// Enumerating the surface yields its designer controls.
    /// </summary>
    internal class DesignerSurface : DesignerSurfaceGrid, IEnumerable<DesignerControl>
    {
        private readonly Image _emptyStateImage;

        public DesignerSurface()
        {
            CurrentGridLineSurface = new GridLineSurface { Visibility = Visibility.Collapsed };
            _emptyStateImage = new Image
            {
                Stretch = System.Windows.Media.Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false
            };
            Children.Add(_emptyStateImage);
            Children.Add(CurrentGridLineSurface);
            Panel.SetZIndex(CurrentGridLineSurface, int.MaxValue);
            UpdateEmptyStateVisibility();
        }

        /// <summary>
        /// The guides shown while a control is moved or resized.
        /// </summary>
        public GridLineSurface CurrentGridLineSurface { get; }

        public Designer Designer => this.GetDesigner();

        public IEnumerable<DesignerControl> Controls => Children.OfType<DesignerControl>();

        public IEnumerable<ISelectable> SelectableControls => Controls.OfType<ISelectable>();

        public int ControlCount => Controls.Count();

        /// <summary>
        /// The designer control at the given z-order position, or null when there is none.
        /// </summary>
        public DesignerControl this[int index] => Controls.ElementAtOrDefault(index);

        public int IndexOf(DesignerControl control)
        {
            return Controls.ToList().IndexOf(control);
        }

        public void Add(DesignerControl control)
        {
            AddAtTop(control);
        }

        public void AddAtTop(DesignerControl control)
        {
            Children.Add(control);
            UpdateEmptyStateVisibility();
        }

        /// <summary>
        /// Puts the control at the given z-order position among the designer controls; past the end it goes on top.
        /// </summary>
        public void AddAtIndex(DesignerControl control, int index)
        {
            var controls = Controls.ToList();
            if (index < 0 || index >= controls.Count)
            {
                AddAtTop(control);
                return;
            }

            Children.Insert(Children.IndexOf(controls[index]), control);
            UpdateEmptyStateVisibility();
        }

        public void Remove(DesignerControl control)
        {
            Children.Remove(control);
            UpdateEmptyStateVisibility();
        }

        public void Clear()
        {
            foreach (var control in Controls.ToList())
            {
                Children.Remove(control);
            }

            UpdateEmptyStateVisibility();
        }

        /// <summary>
        /// The empty-state image shows only while the surface holds no control.
        /// </summary>
        public void UpdateEmptyStateVisibility()
        {
            _emptyStateImage.Visibility = ControlCount == 0 && _emptyStateImage.Source != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Picks the empty-state image that suits the theme.
        /// </summary>
        public void UpdateEmptyStateImageSource(string themeName)
        {
            var name = string.IsNullOrEmpty(themeName) ? "EmptyState_InfoDialog" : $"EmptyState_{themeName}";
            try
            {
                _emptyStateImage.Source = new BitmapImage(new Uri($"/Obdenix.Designer;component/Resources/Images/EmptyState/{name}.png", UriKind.Relative));
            }
            catch (Exception)
            {
                _emptyStateImage.Source = null;
            }

            UpdateEmptyStateVisibility();
        }

        public IEnumerator<DesignerControl> GetEnumerator()
        {
            return Controls.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
