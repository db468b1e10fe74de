/*
 * Binds a TrianglePathInfo model to the shared path control, adding only its style key,
 * constructors and model factory.
 */
using Obdenix.Designer.DataModels;
using System.Windows;

namespace Obdenix.Designer.Controls
{
    class TrianglePathItem : PathItem<TrianglePathInfo>
    {
        static TrianglePathItem()
        {
            // Makes the theme style keyed by this type supply its template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TrianglePathItem),
                new FrameworkPropertyMetadata(typeof(TrianglePathItem)));
        }

        public TrianglePathItem()
            : this(new TrianglePathInfo())
        {
        }
        public TrianglePathItem(TrianglePathInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Returns a fresh default model typed as ControlInfo.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new TrianglePathInfo();
        }
    }
}
