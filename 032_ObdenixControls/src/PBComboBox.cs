using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Obdenix.Controls.Helpers;
 
namespace Obdenix.Controls;

/// <summary>
/// Represents a custom control which has a drop down portion and the possibility to show certain items.
/// </summary>
public class PBComboBox : ComboBox, IIsTabable
{
	#region Dependency properties

	/// <summary>
	/// Declared here but not read in this class; only a template binding makes it visible.
	/// </summary>
	public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(PBComboBox), new PropertyMetadata(new CornerRadius(2)));
	public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register("ShadowDepth", typeof(double), typeof(PBComboBox), new PropertyMetadata(0.0, OnShadowDepthPropertyChanged));

	#endregion Dependency properties

	#region Properties

	public CornerRadius CornerRadius
	{
		get => (CornerRadius) GetValue(CornerRadiusProperty);
		set => SetValue(CornerRadiusProperty, value);
	}

	public double ShadowDepth
	{
		get => (double) GetValue(ShadowDepthProperty);
		set => SetValue(ShadowDepthProperty, value);
	}

	protected bool TemplateApplied { get; set; }
	protected ToggleButton? ToggleButton { get; set; }
	protected Border? ToggleButtonBorder { get; set; }
	protected Popup? Popup { get; set; }
	protected Border? DropDownBorder { get; set; }

	#endregion Properties

	#region Constructors

	public PBComboBox()
	{
		DefaultStyleKey = typeof(PBComboBox);
		// The toggle button's inner border is looked up on Loaded because its visual tree is not
		// built yet when OnApplyTemplate runs.
		Loaded += OnLoaded;
	}

	#endregion Constructors

	#region Methods

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		ToggleButton = GetTemplateChild("toggleButton") as ToggleButton;
		Popup = GetTemplateChild("PART_Popup") as Popup;
		DropDownBorder = GetTemplateChild("dropDownBorder") as Border;

		TemplateApplied = true;
		// Applies a depth set before the template existed. ToggleButtonBorder is still null here,
		// so only the drop-down border gets the effect until Loaded.
		UpdateShadowEffectOnBorders(ShadowDepth);
	}

	#region Dependency properties

	/// <summary>
	/// Occurs when the ShadowDepth property has changed.
	/// </summary>
	/// <param name="d">DependencyObject</param>
	/// <param name="e">EventArgs</param>
	private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((PBComboBox) d).OnShadowDepthChanged((double) e.OldValue, (double) e.NewValue);
	}

	/// <summary>
	/// Occurs when the ShadowDepth property has changed.
	/// </summary>
	/// <param name="oldValue">double</param>
	/// <param name="newValue">double</param>
	protected virtual void OnShadowDepthChanged(double oldValue, double newValue)
	{
		// Runs before the template too; UpdateShadowEffectOnBorders ignores it until
		// TemplateApplied is true.
		UpdateShadowEffectOnBorders(newValue);
	}

	#endregion Dependency properties

	/// <summary>
	/// Updates the shadow effect on the borders of the togglebutton and dropdownborder using the specified shadowdepth.
	/// </summary>
	/// <param name="shadowDepth">double</param>
	protected virtual void UpdateShadowEffectOnBorders(double shadowDepth)
	{
		if (TemplateApplied)
		{
			UpdateShadowEffectOnBorder(shadowDepth, ToggleButtonBorder);
			UpdateShadowEffectOnBorder(shadowDepth, DropDownBorder);
		}
	}

	/// <summary>
	/// Updates the shadow effect on the border using the specified shadowdepth.
	/// </summary>
	/// <param name="shadowDepth">double</param>
	/// <param name="border">Border</param>
	protected virtual void UpdateShadowEffectOnBorder(double shadowDepth, Border? border)
	{
		if (border != null)
		{
			// Zero or negative depth removes the effect entirely instead of creating a zero-depth
			// shadow.
			border.Effect = (shadowDepth <= 0) ? null : DropShadowEffectHelper.CreateDropShadowEffect(shadowDepth);
		}
	}

	#region Event handlers

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// Requires the template to contain an element named toggleButton whose first visual child
		// is a Border, otherwise the border stays null and gets no shadow.
		if (TemplateApplied)
		{
			ToggleButtonBorder = VisualTreeHelper.GetChild(ToggleButton!, 0) as Border;
			UpdateShadowEffectOnBorder(ShadowDepth, ToggleButtonBorder);
		}
	}

	#endregion Event handlers

	#region Interface implementations

	#region IIsTabable

	public Control? GetTabControl()
	{
		// Gives the templated parent as the tab target, or null when this combo box is not inside
		// another control's template.
		return TemplatedParent as Control;
	}

	#endregion IIsTabable

	#endregion Interface implementations

	#endregion Methods
}
