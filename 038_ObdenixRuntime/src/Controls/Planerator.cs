using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// Shows its content on a plane in 3D that turns by <see cref="RotationX"/>,
/// <see cref="RotationY"/> and <see cref="RotationZ"/> degrees around its centre; the flip tiles
/// of <see cref="RetroFlipperNT"/> turn with it.
/// </summary>
public class Planerator : ContentControl
{
    public static readonly DependencyProperty RotationXProperty = RegisterRotation(nameof(RotationX));
    public static readonly DependencyProperty RotationYProperty = RegisterRotation(nameof(RotationY));
    public static readonly DependencyProperty RotationZProperty = RegisterRotation(nameof(RotationZ));

    private readonly AxisAngleRotation3D _rotationX = new(new Vector3D(1, 0, 0), 0);
    private readonly AxisAngleRotation3D _rotationY = new(new Vector3D(0, 1, 0), 0);
    private readonly AxisAngleRotation3D _rotationZ = new(new Vector3D(0, 0, 1), 0);
    private readonly Viewport2DVisual3D _plane;
    private readonly Viewport3D _viewport;
    private readonly Border _host = new();

    public Planerator()
    {
        var transform = new Transform3DGroup();
        transform.Children.Add(new RotateTransform3D(_rotationX));
        transform.Children.Add(new RotateTransform3D(_rotationY));
        transform.Children.Add(new RotateTransform3D(_rotationZ));

        var material = new DiffuseMaterial(Brushes.White);
        Viewport2DVisual3D.SetIsVisualHostMaterial(material, true);
        _plane = new Viewport2DVisual3D { Material = material, Transform = transform, Visual = _host };

        _viewport = new Viewport3D { ClipToBounds = false, IsHitTestVisible = false };
        _viewport.Children.Add(_plane);
        _viewport.Children.Add(new ModelVisual3D { Content = new AmbientLight(Colors.White) });
        base.Content = _viewport;
    }

    public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }

    public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }

    public double RotationZ { get => (double)GetValue(RotationZProperty); set => SetValue(RotationZProperty, value); }

    /// <summary>The element shown on the plane (the control's own Content is the 3D scene).</summary>
    public object Child
    {
        get => _host.Child;
        set => _host.Child = value as UIElement;
    }

    protected override void OnContentChanged(object oldContent, object newContent)
    {
        // XAML content goes onto the plane; the 3D scene stays the control's content.
        if (!ReferenceEquals(newContent, _viewport))
        {
            Child = newContent;
            base.Content = _viewport;
            return;
        }
        base.OnContentChanged(oldContent, newContent);
    }

    protected override Size MeasureOverride(Size constraint)
    {
        _host.Measure(constraint);
        base.MeasureOverride(constraint);
        return _host.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _host.Arrange(new Rect(arrangeBounds));
        UpdateScene(arrangeBounds);
        base.ArrangeOverride(arrangeBounds);
        return arrangeBounds;
    }

    /// <summary>A plane of the control's size centred on the origin, seen from a camera that fills the control with it.</summary>
    private void UpdateScene(Size size)
    {
        double w = size.Width / 2, h = size.Height / 2;
        _plane.Geometry = new MeshGeometry3D
        {
            Positions = new Point3DCollection { new(-w, h, 0), new(-w, -h, 0), new(w, -h, 0), new(w, h, 0) },
            TextureCoordinates = new PointCollection { new(0, 0), new(0, 1), new(1, 1), new(1, 0) },
            TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 }
        };
        const double fieldOfView = 45;
        var distance = w / Math.Tan(fieldOfView / 2 * Math.PI / 180);
        _viewport.Camera = new PerspectiveCamera(new Point3D(0, 0, distance), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), fieldOfView);
    }

    private static DependencyProperty RegisterRotation(string name) =>
        DependencyProperty.Register(name, typeof(double), typeof(Planerator), new PropertyMetadata(0.0, (d, e) =>
        {
            var p = (Planerator)d;
            var angle = (double)e.NewValue;
            if (e.Property.Name == nameof(RotationX)) p._rotationX.Angle = angle;
            else if (e.Property.Name == nameof(RotationY)) p._rotationY.Angle = angle;
            else p._rotationZ.Angle = angle;
        }));
}
