/*
 * Shows a control's distance to each of the four surface edges: a band on each side sized to the
 * gap, plus a text label giving the distance. Labels are in unscaled surface units, while band
 * sizes and offsets are multiplied by the designer's content scale. InitializeTemplate looks up
 * the template parts by name, and UpdateVisual lays them out again. When a gap is shorter than a
 * minimum length, its label moves to an outside band placed past that surface edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    internal class MarginChrome : DesignerChrome
    {
        /// <summary>
        /// Each side has an inner band with its own text and an outside band with its own text,
        /// used when the gap is too short for the label.
        /// </summary>
        protected Grid LeftGridRoot { get; set; }
        protected Grid LeftGridOutsideRoot { get; set; }
        protected TextBlock LeftGridText { get; set; }
        protected TextBlock LeftGridOutsideText { get; set; }

        protected Grid TopGridRoot { get; set; }
        protected Grid TopGridOutsideRoot { get; set; }
        protected TextBlock TopGridText { get; set; }
        protected TextBlock TopGridOutsideText { get; set; }

        protected Grid RightGridRoot { get; set; }
        protected Grid RightGridOutsideRoot { get; set; }
        protected TextBlock RightGridText { get; set; }
        protected TextBlock RightGridOutsideText { get; set; }

        protected Grid BottomGridRoot { get; set; }
        protected Grid BottomGridOutsideRoot { get; set; }
        protected TextBlock BottomGridText { get; set; }
        protected TextBlock BottomGridOutsideText { get; set; }

        /// <summary>
        /// This static constructor sets the default name for the class.
        /// </summary>
        static MarginChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MarginChrome), new FrameworkPropertyMetadata(typeof(MarginChrome)));
        }

        public MarginChrome(DesignerControl control) : base(control) { }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            LeftGridRoot = GetTemplateChild("LeftGridRoot") as Grid;
            LeftGridOutsideRoot = GetTemplateChild("LeftGridOutsideRoot") as Grid;
            LeftGridText = GetTemplateChild("LeftGridText") as TextBlock;
            LeftGridOutsideText = GetTemplateChild("LeftGridOutsideText") as TextBlock;

            TopGridRoot = GetTemplateChild("TopGridRoot") as Grid;
            TopGridOutsideRoot = GetTemplateChild("TopGridOutsideRoot") as Grid;
            TopGridText = GetTemplateChild("TopGridText") as TextBlock;
            TopGridOutsideText = GetTemplateChild("TopGridOutsideText") as TextBlock;

            RightGridRoot = GetTemplateChild("RightGridRoot") as Grid;
            RightGridOutsideRoot = GetTemplateChild("RightGridOutsideRoot") as Grid;
            RightGridText = GetTemplateChild("RightGridText") as TextBlock;
            RightGridOutsideText = GetTemplateChild("RightGridOutsideText") as TextBlock;

            BottomGridRoot = GetTemplateChild("BottomGridRoot") as Grid;
            BottomGridOutsideRoot = GetTemplateChild("BottomGridOutsideRoot") as Grid;
            BottomGridText = GetTemplateChild("BottomGridText") as TextBlock;
            BottomGridOutsideText = GetTemplateChild("BottomGridOutsideText") as TextBlock;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // Without a designer or a surface there is no scale or edge to measure against, so the
            // parts keep their previous layout.
            if (ContainingDesigner == null || ContainingSurface == null) return;

            var left = Control.Margin.Left;
            var top = Control.Margin.Top;
            var baseScale = ContainingDesigner.ContentScale;

            double width = Control.ActualWidth * baseScale;
            double height = Control.ActualHeight * baseScale;

            double surfaceWidth = ContainingSurface.ActualWidth * baseScale;
            double surfaceHeight = ContainingSurface.ActualHeight * baseScale;

            // minThickness offsets each band 10 units before the control's center line. minLength
            // is 40 passed through Scale with the content scale, and any gap below it moves its
            // label outside.
            var minThickness = 10;
            var minLength = 40.0.Scale(baseScale);

            double realLeft = left * baseScale;
            double realTop = top * baseScale;
            double realRight = realLeft + width;
            double realBottom = realTop + height;

            // lineLeftWidth is the scaled horizontal center of the control and lineRightBottom its
            // vertical center. Top and bottom bands are placed from the first, left and right
            // bands from the second. Example at scale 2 with margin 30, 15 and a 100 by 40
            // control: center x = 60 + 100 = 160 and center y = 30 + 40 = 70.
            double lineLeftWidth = realLeft + width / 2;
            double lineRightBottom = realTop + height / 2;

            double gridLeft = realLeft;
            double gridTop = realTop;
            // Right and bottom gaps are the scaled surface size minus the control's scaled far
            // edge. Continuing the example with a 400 by 300 surface: gridRight = 800 - 260 = 540
            // and gridBottom = 600 - 110 = 490.
            double gridRight = surfaceWidth - realRight;
            double gridBottom = surfaceHeight - realBottom;

            // A control past an edge gives a negative gap, which is clamped to 0 so no band gets a
            // negative size.
            if (gridLeft < 0)
                gridLeft = 0;
            if (gridTop < 0)
                gridTop = 0;
            if (gridRight < 0)
                gridRight = 0;
            if (gridBottom < 0)
                gridBottom = 0;

            // The label shows the unscaled left margin rounded to a whole number, 30 in the
            // example.
            LeftGridText.Text = Math.Round(left).ToString();
            LeftGridRoot.Width = gridLeft;
            LeftGridRoot.Margin = new Thickness(0, lineRightBottom - minThickness, 0, 0);
            // A negative left margin equal to its own width puts the outside band just left of the
            // surface, and its text copies the inner label.
            if (gridLeft < minLength)
            {
                LeftGridText.Visibility = Visibility.Hidden;
                LeftGridOutsideRoot.Visibility = Visibility.Visible;
                LeftGridOutsideRoot.Margin = new Thickness(-LeftGridOutsideRoot.Width, lineRightBottom - minThickness, 0, 0);
                LeftGridOutsideText.Visibility = Visibility.Visible;
                LeftGridOutsideText.Text = LeftGridText.Text;
            }
            else
            {
                LeftGridText.Visibility = Visibility.Visible;
                LeftGridOutsideRoot.Visibility = Visibility.Hidden;
            }

            TopGridText.Text = Math.Round(top).ToString();
            TopGridRoot.Height = gridTop;
            TopGridRoot.Margin = new Thickness(lineLeftWidth - minThickness, 0, 0, 0);
            if (gridTop < minLength)
            {
                TopGridText.Visibility = Visibility.Hidden;
                TopGridOutsideRoot.Visibility = Visibility.Visible;
                TopGridOutsideRoot.Margin = new Thickness(lineLeftWidth - minThickness, -TopGridOutsideRoot.Height, 0, 0);
                TopGridOutsideText.Visibility = Visibility.Visible;
                TopGridOutsideText.Text = TopGridText.Text;
            }
            else
            {
                TopGridText.Visibility = Visibility.Visible;
                TopGridOutsideRoot.Visibility = Visibility.Hidden;
            }

            // The right distance is surface width minus control width minus left margin, in
            // unscaled units, so 400 - 100 - 30 = 270 in the example. Margin.Right is not read.
            RightGridText.Text = Math.Round(ContainingSurface.ActualWidth - Control.ActualWidth - left).ToString();
            RightGridRoot.Width = gridRight;
            RightGridRoot.Margin = new Thickness(realRight, lineRightBottom - minThickness, 0, 0);
            if (gridRight < minLength)
            {
                RightGridText.Visibility = Visibility.Hidden;
                RightGridOutsideRoot.Visibility = Visibility.Visible;
                // The outside band starts at the scaled surface width with a negative right margin
                // of its own width, so it sits past the right edge.
                RightGridOutsideRoot.Margin = new Thickness(surfaceWidth, lineRightBottom - minThickness, -RightGridOutsideRoot.Width, 0);
                RightGridOutsideText.Visibility = Visibility.Visible;
                RightGridOutsideText.Text = RightGridText.Text;
            }
            else
            {
                RightGridText.Visibility = Visibility.Visible;
                RightGridOutsideRoot.Visibility = Visibility.Hidden;
            }

            // The bottom distance follows the same rule downward, 300 - 40 - 15 = 245 in the
            // example.
            BottomGridText.Text = Math.Round(ContainingSurface.ActualHeight - Control.ActualHeight - top).ToString();
            BottomGridRoot.Height = gridBottom;
            BottomGridRoot.Margin = new Thickness(lineLeftWidth - minThickness, realBottom, 0, 0);
            if (gridBottom < minLength)
            {
                BottomGridText.Visibility = Visibility.Hidden;
                BottomGridOutsideRoot.Visibility = Visibility.Visible;
                BottomGridOutsideRoot.Margin = new Thickness(lineLeftWidth - minThickness, surfaceHeight, 0, -BottomGridOutsideRoot.Height);
                BottomGridOutsideText.Visibility = Visibility.Visible;
                BottomGridOutsideText.Text = BottomGridText.Text;
            }
            else
            {
                BottomGridText.Visibility = Visibility.Visible;
                BottomGridOutsideRoot.Visibility = Visibility.Hidden;
            }
        }

    }
}
