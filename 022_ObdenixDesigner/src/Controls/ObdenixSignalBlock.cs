/*
 * Draws a block of round signal lamps, one per entry parsed from the Signals text, and lights,
 * darkens or blinks each lamp according to rules tested against Value. UpdateSignals is the
 * central path: it parses Signals into SignalList, drops the previous lamp state and picks a
 * vertical or horizontal layout from the current size. It then calls UpdateControls to rebuild the
 * grid of lamps and UpdateValue to set each lamp's state. SignalList, SignalControls and
 * SignalAnimations are kept index-aligned, so entry i of each belongs to the same lamp. Once the
 * template is applied, the appearance properties patch the existing borders and ellipses in place;
 * a Signals change or an orientation flip on resize triggers a full rebuild, and a Value change
 * only re-runs the state pass.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls {
    /// <summary>
    /// A templated control that expects its template to supply a Border named BaseControl, a Border
    /// named InnerBorder and a Grid named InnerGrid; the lamps themselves are created in code
    /// inside InnerGrid.
    /// </summary>
    public class ObdenixSignalBlock : Obdenix.Controls.TemplateControl {

        #region Static

        /// <summary>
        /// A ready-made definition string that can be assigned to Signals; it is built from the
        /// same '|', '$', '~' and ';' characters that Encode escapes.
        /// </summary>
        public const string DefaultSignalBlockDefinition = "#FFFF2B00$On$N;LT;0;On~N;LT;-10;Blink|#FFFFA500$Off$N;EQ;0;On|#FF0FB200$Off$N;GT;0;On~N;GT;10;Blink";
       
        /// <summary>
        /// All registered in the static constructor; those with a change callback route through a
        /// static handler into a protected virtual instance method, so a subclass can override the
        /// reaction.
        /// </summary>
        public static readonly DependencyProperty SignalsProperty;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty BlockBackgroundProperty;
        public static readonly DependencyProperty BlockBorderBrushProperty;
        public static readonly DependencyProperty BlockBorderThicknessProperty;
        public static readonly DependencyProperty BlockBorderCornerRadiusProperty;
        public static readonly DependencyProperty MinimumElementSpacingProperty;
        public static readonly DependencyProperty SignalBackgroundProperty;
        public static readonly DependencyProperty SignalBorderBrushProperty;
        public static readonly DependencyProperty SignalBorderThicknessProperty;
        public static readonly DependencyProperty SignalBorderPaddingProperty;
        public static readonly DependencyProperty IDProperty;
        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty SubtitleProperty;
        public static readonly DependencyProperty ShadowDepthProperty;

        #endregion // Static

        #region Signals

        /// <summary>
        /// Text definition of the lamps, parsed by ObdenixSignalCollection.Parse in UpdateSignals,
        /// where null is treated as an empty string and a null parse result as an empty collection.
        /// </summary>
        public string Signals {
            get { return (string)GetValue(SignalsProperty); }
            set { SetValue(SignalsProperty, value); }
        }

        static void OnSignalsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnSignalsPropertyChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied there are no parts to build into, so the change is only
        /// stored; the build then comes from a later UpdateSignals call, such as the one
        /// OnSizeChanged makes while SignalVerticalOriented is still null.
        /// </summary>
        protected virtual void OnSignalsPropertyChanged(string oldValue, string newValue) {
            if (TemplateApplied) {
                UpdateSignals();
            }
        }

        #endregion // Signals

        #region Value

        /// <summary>
        /// The input that the lamp rules are tested against; only string, double and bool are
        /// evaluated, so an int or decimal is logged as invalid and every lamp stays at its default
        /// state.
        /// </summary>
        public object Value {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnValueChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Only re-evaluates lamp states; the ellipses and grid layout are left as they were built.
        /// </summary>
        protected virtual void OnValueChanged(object oldValue, object newValue) {
            if (TemplateApplied) {
                UpdateValue();
            }
        }

        #endregion // Value

        #region BlockBackground

        public Brush BlockBackground {
            get { return (Brush)GetValue(BlockBackgroundProperty); }
            set { SetValue(BlockBackgroundProperty, value); }
        }

        static void OnBlockBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnBlockBackgroundPropertyChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        /// <summary>
        /// Unlike the other block properties, this one is applied even when no signals are defined,
        /// replacing the AliceBlue background that UpdateControls sets for an empty list; null
        /// falls back to black.
        /// </summary>
        protected virtual void OnBlockBackgroundPropertyChanged(Brush oldValue, Brush newValue) {
            if (TemplateApplied) {
                BaseControl.Background = newValue ?? new SolidColorBrush(Colors.Black);
                InnerBorder.Background = newValue ?? new SolidColorBrush(Colors.Black);
            }
        }

        #endregion // BlockBackground

        #region BlockBorderBrush

        public Brush BlockBorderBrush {
            get { return (Brush)GetValue(BlockBorderBrushProperty); }
            set { SetValue(BlockBorderBrushProperty, value); }
        }

        static void OnBlockBorderBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnBlockBorderBrushPropertyChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        /// <summary>
        /// Reads the property itself, which equals newValue at this point; null falls back to
        /// LightSteelBlue, the registered default.
        /// </summary>
        protected virtual void OnBlockBorderBrushPropertyChanged(Brush oldValue, Brush newValue) {
            if (TemplateApplied && SignalList.Count > 0) {
                BaseControl.BorderBrush = BlockBorderBrush ?? new SolidColorBrush(Colors.LightSteelBlue);
            }
        }

        #endregion // BlockBorderBrush

        #region BlockBorderThickness

        public double BlockBorderThickness {
            get { return (double)GetValue(BlockBorderThicknessProperty); }
            set { SetValue(BlockBorderThicknessProperty, value); }
        }

        static void OnBlockBorderThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnBlockBorderThicknessPropertyChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// A negative thickness is replaced by 5 here, whereas a full rebuild in UpdateControls
        /// clamps it to 0.
        /// </summary>
        protected virtual void OnBlockBorderThicknessPropertyChanged(double oldValue, double newValue) {
            if (TemplateApplied && SignalList.Count > 0) {
                BaseControl.BorderThickness = new Thickness(newValue < 0 ? 5 : newValue);
            }
        }

        #endregion // BlockBorderThickness

        #region BlockBorderCornerRadius

        public double BlockBorderCornerRadius {
            get { return (double)GetValue(BlockBorderCornerRadiusProperty); }
            set { SetValue(BlockBorderCornerRadiusProperty, value); }
        }

        static void OnBlockBorderCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnBlockBorderCornerRadiusPropertyChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Both borders get the same radius so the inner background follows the outer rounded
        /// corners; a negative value becomes 5 here but 0 in UpdateControls.
        /// </summary>
        protected virtual void OnBlockBorderCornerRadiusPropertyChanged(double oldValue, double newValue) {
            if (TemplateApplied && SignalList.Count > 0) {
                double x = newValue < 0 ? 5 : newValue;
                BaseControl.CornerRadius = new CornerRadius(x);
                InnerBorder.CornerRadius = new CornerRadius(x);
            }
        }

        #endregion // BlockBorderCornerRadius

        #region MinimumElementSpacing

        public double MinimumElementSpacing {
            get { return (double)GetValue(MinimumElementSpacingProperty); }
            set { SetValue(MinimumElementSpacingProperty, value); }
        }

        static void OnMinimumElementSpacingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnMinimumElementSpacingPropertyChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Only the fixed-size spacer rows and columns are absolute; the lamp cells are star-sized,
        /// so this resizes the gaps without touching the lamps. Example: with three vertical lamps,
        /// rows 0, 2, 4 and 6 and columns 0 and 2 take the new size. Negative values become 10
        /// here.
        /// </summary>
        protected virtual void OnMinimumElementSpacingPropertyChanged(double oldValue, double newValue) {
            if (TemplateApplied && SignalList.Count > 0) {
                double x = newValue < 0 ? 10 : newValue;
                foreach (var item in InnerGrid.RowDefinitions) {
                    if (item.Height.IsAbsolute) {
                        item.Height = new GridLength(x);
                    }
                }
                foreach (var item in InnerGrid.ColumnDefinitions) {
                    if (item.Width.IsAbsolute) {
                        item.Width = new GridLength(x);
                    }
                }
            }
        }

        #endregion // MinimumElementSpacing

        #region SignalBackground

        public Brush SignalBackground {
            get { return (Brush)GetValue(SignalBackgroundProperty); }
            set { SetValue(SignalBackgroundProperty, value); }
        }

        static void OnSignalBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnSignalBackgroundPropertyChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        /// <summary>
        /// Only the outer ring (Item1) is changed; the loop relies on SignalControls being exactly
        /// as long as SignalList.
        /// </summary>
        protected virtual void OnSignalBackgroundPropertyChanged(Brush oldValue, Brush newValue) {
            if (TemplateApplied && SignalList.Count > 0) {
                for (int i = 0; i < SignalList.Count; i++) {
                    SignalControls[i].Item1.Fill = newValue ?? new SolidColorBrush(Colors.White);
                }
            }
        }

        #endregion // SignalBackground

        #region SignalBorderBrush

        public Brush SignalBorderBrush {
            get { return (Brush)GetValue(SignalBorderBrushProperty); }
            set { SetValue(SignalBorderBrushProperty, value); }
        }

        static void OnSignalBorderBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnSignalBorderBrushPropertyChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        /// <summary>
        /// With a null brush each ring falls back to its own signal's color, matching the per-lamp
        /// choice made in UpdateControls.
        /// </summary>
        protected virtual void OnSignalBorderBrushPropertyChanged(Brush oldValue, Brush newValue) {
            if (TemplateApplied && SignalList.Count > 0) {
                for (int i = 0; i < SignalList.Count; i++) {
                    var item = SignalList[i];
                    SignalControls[i].Item1.Stroke = newValue ?? new SolidColorBrush(item.Color);
                }
            }
        }

        #endregion // SignalBorderBrush

        #region SignalBorderThickness

        public double SignalBorderThickness {
            get { return (double)GetValue(SignalBorderThicknessProperty); }
            set { SetValue(SignalBorderThicknessProperty, value); }
        }

        static void OnSignalBorderThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnSignalBorderThicknessPropertyChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// A negative value is written back as 4, which re-enters this callback with 4 and applies
        /// it; the return keeps the negative value from reaching the ellipses. Outside this branch
        /// a negative value stays stored and UpdateControls clamps it to 0.
        /// </summary>
        protected virtual void OnSignalBorderThicknessPropertyChanged(double oldValue, double newValue) {
            if (TemplateApplied && SignalList.Count > 0) {
                if (newValue < 0) {
                    SignalBorderThickness = 4;
                    return;
                }

                for (int i = 0; i < SignalList.Count; i++) {
                    SignalControls[i].Item1.StrokeThickness = newValue;
                }
            }
        }

        #endregion // SignalBorderThickness

        #region SignalBorderPadding

        public double SignalBorderPadding {
            get { return (double)GetValue(SignalBorderPaddingProperty); }
            set { SetValue(SignalBorderPaddingProperty, value); }
        }

        static void OnSignalBorderPaddingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ObdenixSignalBlock)d).OnSignalBorderPaddingPropertyChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Padding is the margin between the outer ring and the inner lamp inside each 100 by 100
        /// lamp grid; a negative value is written back as 9 and re-enters this callback. Example:
        /// padding 9 leaves an inner lamp 82 units across before the Viewbox scales it.
        /// </summary>
        protected virtual void OnSignalBorderPaddingPropertyChanged(double oldValue, double newValue) {
            if (TemplateApplied && SignalList.Count > 0) {
                if (newValue < 0) {
                    SignalBorderPadding = 9;
                    return;
                }

                for (int i = 0; i < SignalList.Count; i++) {
                    SignalControls[i].Item2.Margin = new Thickness(newValue);
                }
            }
        }

        #endregion // SignalBorderPadding

        #region ID, shadow frame and padding

        // Written by the Designer for every control; the block draws no shadow frame, so it only
        // holds them.

        public string ID {
            get { return (string)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Subtitle {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        /// <summary>
        /// Registered as int with default 0; like ID, Title and Subtitle it has no change callback
        /// in this class.
        /// </summary>
        public int ShadowDepth {
            get { return (int)GetValue(ShadowDepthProperty); }
            set { SetValue(ShadowDepthProperty, value); }
        }

        /// <summary>
        /// Plain CLR properties rather than dependency properties, so they cannot be bound or
        /// styled and raise no change notification.
        /// </summary>
        public double PaddingLeft { get; set; }

        public double PaddingTop { get; set; }

        public double PaddingRight { get; set; }

        public double PaddingBottom { get; set; }

        #endregion // ID, shadow frame and padding

        #region Internal

        /// <summary>
        /// Set by UpdateSignals, which substitutes an empty collection when parsing returns null.
        /// </summary>
        protected ObdenixSignalCollection SignalList { get; private set; }

        /// <summary>
        /// Null until UpdateSignals first runs, then true if the control was taller than wide at
        /// that time; OnSizeChanged compares it with the current size to decide whether to rebuild.
        /// </summary>
        protected bool? SignalVerticalOriented { get; private set; }

        /// <summary>
        /// One storyboard slot per lamp, at the same index as in SignalList; a slot is non-null
        /// only while that lamp has a blink animation.
        /// </summary>
        protected Storyboard[] SignalAnimations { get; private set; }

        /// <summary>
        /// For each lamp, Item1 is the outer ring ellipse and Item2 is the inner colored lamp whose
        /// Fill and Opacity UpdateValue drives.
        /// </summary>
        protected Tuple<Ellipse, Ellipse>[] SignalControls { get; private set; }

        protected Border BaseControl { get; set; }

        protected Border InnerBorder { get; set; }

        protected Grid InnerGrid { get; set; }

        #endregion // Internal

        /// <summary>
        /// Registers each dependency property with its default and callback, then overrides
        /// DefaultStyleKey so WPF looks up the template keyed by this type rather than by the base
        /// class.
        /// </summary>
        static ObdenixSignalBlock() {

            SignalsProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.Signals), typeof(string), typeof(ObdenixSignalBlock), new PropertyMetadata(null, new PropertyChangedCallback(OnSignalsPropertyChanged)));
            ValueProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.Value), typeof(object), typeof(ObdenixSignalBlock), new PropertyMetadata(null, new PropertyChangedCallback(OnValuePropertyChanged)));
            BlockBackgroundProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.BlockBackground), typeof(Brush), typeof(ObdenixSignalBlock), new PropertyMetadata(new SolidColorBrush(Colors.Black), new PropertyChangedCallback(OnBlockBackgroundPropertyChanged)));
            BlockBorderBrushProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.BlockBorderBrush), typeof(Brush), typeof(ObdenixSignalBlock), new PropertyMetadata(new SolidColorBrush(Colors.LightSteelBlue), new PropertyChangedCallback(OnBlockBorderBrushPropertyChanged)));
            BlockBorderThicknessProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.BlockBorderThickness), typeof(double), typeof(ObdenixSignalBlock), new PropertyMetadata(5.0, new PropertyChangedCallback(OnBlockBorderThicknessPropertyChanged)));
            BlockBorderCornerRadiusProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.BlockBorderCornerRadius), typeof(double), typeof(ObdenixSignalBlock), new PropertyMetadata(5.0, new PropertyChangedCallback(OnBlockBorderCornerRadiusPropertyChanged)));
            MinimumElementSpacingProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.MinimumElementSpacing), typeof(double), typeof(ObdenixSignalBlock), new PropertyMetadata(10.0, new PropertyChangedCallback(OnMinimumElementSpacingPropertyChanged)));
            SignalBackgroundProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.SignalBackground), typeof(Brush), typeof(ObdenixSignalBlock), new PropertyMetadata(new SolidColorBrush(Colors.White), new PropertyChangedCallback(OnSignalBackgroundPropertyChanged)));
            SignalBorderBrushProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.SignalBorderBrush), typeof(Brush), typeof(ObdenixSignalBlock), new PropertyMetadata(null, new PropertyChangedCallback(OnSignalBorderBrushPropertyChanged)));
            SignalBorderThicknessProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.SignalBorderThickness), typeof(double), typeof(ObdenixSignalBlock), new PropertyMetadata(4.0, new PropertyChangedCallback(OnSignalBorderThicknessPropertyChanged)));
            SignalBorderPaddingProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.SignalBorderPadding), typeof(double), typeof(ObdenixSignalBlock), new PropertyMetadata(9.0, new PropertyChangedCallback(OnSignalBorderPaddingPropertyChanged)));
            IDProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.ID), typeof(string), typeof(ObdenixSignalBlock), new PropertyMetadata(string.Empty));
            TitleProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.Title), typeof(string), typeof(ObdenixSignalBlock), new PropertyMetadata(string.Empty));
            SubtitleProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.Subtitle), typeof(string), typeof(ObdenixSignalBlock), new PropertyMetadata(string.Empty));
            ShadowDepthProperty = DependencyProperty.Register(nameof(ObdenixSignalBlock.ShadowDepth), typeof(int), typeof(ObdenixSignalBlock), new PropertyMetadata(0));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObdenixSignalBlock), new FrameworkPropertyMetadata(typeof(ObdenixSignalBlock)));
        }

        #region ctor

        /// <summary>
        /// Orientation is derived from the actual size, so the control listens for size changes to
        /// rebuild when it turns from wide to tall or back.
        /// </summary>
        public ObdenixSignalBlock() {
            SizeChanged += OnSizeChanged;
        }

        #endregion // ctor

        #region TemplateControl

        /// <summary>
        /// Looks up the three template parts by the names of the matching properties; the as casts
        /// yield null for a part that is absent or of another type.
        /// </summary>
        protected override void InitializeTemplate() {
            base.InitializeTemplate();

            BaseControl = GetTemplateChild(nameof(ObdenixSignalBlock.BaseControl)) as Border;
            InnerBorder = GetTemplateChild(nameof(ObdenixSignalBlock.InnerBorder)) as Border;
            InnerGrid = GetTemplateChild(nameof(ObdenixSignalBlock.InnerGrid)) as Grid;
        }

        #endregion // TemplateControl

        #region Signals property

        /// <summary>
        /// The order matters: the list is parsed first because the array sizes come from it, old
        /// storyboards are stopped before their lamps are replaced, orientation is captured before
        /// UpdateControls lays out rows or columns from it, and UpdateValue runs last because it
        /// writes into the newly created ellipses.
        /// </summary>
        protected virtual void UpdateSignals() {
            try {
                SignalList = ObdenixSignalCollection.Parse(Signals ?? String.Empty) ?? new ObdenixSignalCollection();

                // Clearing these entries only drops the old references; the array itself is
                // replaced further down.
                if (SignalControls is not null) {
                    for (int i = 0; i < SignalControls.Length; i++) {
                        if (SignalControls[i] is not null) {
                            SignalControls[i] = null;
                        }
                    }
                }

                // Each running blink is stopped before its reference is dropped, so no storyboard
                // keeps driving an ellipse from the previous build.
                if (SignalAnimations is not null) {
                    for (int i = 0; i < SignalAnimations.Length; i++) {
                        if (SignalAnimations[i] is not null) {
                            SignalAnimations[i].Stop();
                            SignalAnimations[i] = null;
                        }
                    }
                }

                // Both arrays are sized to the signal count, so index i lines up across
                // SignalList, SignalControls and SignalAnimations.
                if (SignalList.Count > 0) {
                    SignalControls = new Tuple<Ellipse, Ellipse>[SignalList.Count];
                    SignalAnimations = new Storyboard[SignalList.Count];
                }
                else {
                    SignalControls = Array.Empty<Tuple<Ellipse, Ellipse>>();
                    SignalAnimations = Array.Empty<Storyboard>();
                }

                // Ties count as horizontal, so a square control, or one not yet measured with both
                // sizes at 0, lays its lamps out in a row.
                SignalVerticalOriented = ActualHeight > ActualWidth;

                UpdateControls();
                UpdateValue();
            }
            catch (Exception ex) {
                // Any exception during parsing or rebuilding is logged and swallowed, leaving
                // whatever state had been reached before it.
                Helpers.LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Rebuilds the block from scratch: applies the border settings, recreates the grid rows
        /// and columns, then creates one Viewbox per signal. Negative sizes are clamped to 0 here.
        /// </summary>
        protected virtual void UpdateControls() {

            if (SignalList.Count > 0) {

                double cornerRadius = BlockBorderCornerRadius < 0 ? 0 : BlockBorderCornerRadius;
                double borderThickness = BlockBorderThickness < 0 ? 0 : BlockBorderThickness;
                double signalSpacing = MinimumElementSpacing < 0 ? 0 : MinimumElementSpacing;
                double signalBorderThickness = SignalBorderThickness < 0 ? 0 : SignalBorderThickness;
                double signalBorderPadding = SignalBorderPadding < 0 ? 0 : SignalBorderPadding;

                BaseControl.CornerRadius = new CornerRadius(cornerRadius);
                BaseControl.BorderThickness = new Thickness(borderThickness);
                BaseControl.BorderBrush = BlockBorderBrush;
                BaseControl.Background = BlockBackground ?? new SolidColorBrush(Colors.Black);

                InnerBorder.CornerRadius = new CornerRadius(cornerRadius);
                InnerBorder.Background = BlockBackground ?? new SolidColorBrush(Colors.Black);

                // Rows and columns are cleared together with the children; the check skips
                // clearing when the grid holds no lamps, which is its state before the first
                // build.
                if (InnerGrid.Children.Count > 0) {
                    InnerGrid.Children.Clear();
                    InnerGrid.RowDefinitions.Clear();
                    InnerGrid.ColumnDefinitions.Clear();
                }

                // The first definition is a fixed spacer, and each lamp adds a star-sized cell
                // plus another spacer, so n lamps give 2n+1 cells along the main axis and three
                // across it. Example: three vertical lamps give rows spacer, lamp, spacer, lamp,
                // spacer, lamp, spacer and columns spacer, lamp, spacer.
                if (SignalList.Count > 0 && SignalVerticalOriented is not null) {

                    var elementCount = SignalList.Count;
                    if (SignalVerticalOriented.Value) {

                        InnerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(signalSpacing) });

                        while (elementCount > 0) {
                            --elementCount;
                            InnerGrid.RowDefinitions.Add(new RowDefinition());
                            InnerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(signalSpacing) });
                        }

                        InnerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width= new GridLength(signalSpacing) });
                        InnerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        InnerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(signalSpacing) });
                    }
                    else {

                        InnerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(signalSpacing) });

                        while (elementCount > 0) {
                            --elementCount;
                            InnerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                            InnerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(signalSpacing) });
                        }

                        InnerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(signalSpacing) });
                        InnerGrid.RowDefinitions.Add(new RowDefinition());
                        InnerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(signalSpacing) });
                    }

                    // Lamps sit in the odd cells 1, 3, 5 and so on, stepping past each spacer,
                    // while the cross axis uses the middle cell 1.
                    var indexBase = 1;
                    var signalColor = SignalBackground ?? new SolidColorBrush(Colors.White);
                    for (int i = 0; i < SignalList.Count; i++) {
                        var signal = SignalList[i];
                        // With no SignalBorderBrush, the ring takes the signal's own color.
                        var borderColor = SignalBorderBrush is null ? (new SolidColorBrush(signal.Color)) as Brush : SignalBorderBrush;

                        // Each lamp is drawn in a fixed 100 by 100 grid inside a Viewbox, which
                        // scales it uniformly into its cell, so stroke thickness and padding are
                        // measured in that 100-unit square rather than in screen units.
                        var viewbox = new Viewbox();

                        var outerEllipse = new Ellipse();
                        outerEllipse.Fill = signalColor;
                        outerEllipse.Stroke = borderColor;
                        outerEllipse.StrokeThickness = signalBorderThickness;
                        outerEllipse.Stretch = Stretch.Uniform;

                        // The inner ellipse is drawn on top of the ring because it is added to the
                        // grid after it; UpdateValue later changes its Fill and Opacity.
                        var innerEllipse = new Ellipse();
                        innerEllipse.Fill = new SolidColorBrush(signal.Color);
                        innerEllipse.Margin = new Thickness(signalBorderPadding);
                        innerEllipse.Stretch = Stretch.Uniform;

                        var grid = new Grid() { Width = 100, Height = 100 };
                        grid.Children.Add(outerEllipse);
                        grid.Children.Add(innerEllipse);

                        viewbox.Child = grid;
                        // Stored at index i so the property callbacks and UpdateValue can reach
                        // the ellipses without searching the visual tree.
                        SignalControls[i] = new Tuple<Ellipse, Ellipse>(outerEllipse, innerEllipse);

                        if (SignalVerticalOriented.Value) {
                            Grid.SetRow(viewbox, indexBase);
                            Grid.SetColumn(viewbox, 1);
                        }
                        else {
                            Grid.SetRow(viewbox, 1);
                            Grid.SetColumn(viewbox, indexBase);
                        }
                        indexBase += 2;

                        InnerGrid.Children.Add(viewbox);
                    }
                }
            }
            else {
                // With no signals, the block shows a flat AliceBlue area with no border or
                // rounding, and any previous lamps are removed.
                BaseControl.CornerRadius = new CornerRadius(0);
                BaseControl.BorderThickness = new Thickness(0);
                BaseControl.BorderBrush = new SolidColorBrush(Colors.White);
                BaseControl.Background = new SolidColorBrush(Colors.AliceBlue);
                
                InnerBorder.CornerRadius = new CornerRadius(0);
                InnerBorder.Background = new SolidColorBrush(Colors.AliceBlue);

                if (InnerGrid.Children.Count > 0) {
                    InnerGrid.Children.Clear();
                    InnerGrid.RowDefinitions.Clear();
                    InnerGrid.ColumnDefinitions.Clear();
                }
            }
        }

        /// <summary>
        /// Computes a state for each lamp, then applies it. Each signal starts at its DefaultType,
        /// its rules for the Value's type are tested in order, and every match overwrites the
        /// state, so the last matching rule wins. Example: rules GT 5 On followed by GT 20 Blink
        /// give Blink for 30, On for 10 and the default for 3.
        /// </summary>
        protected virtual void UpdateValue() {
            try {
                if (SignalList.Count > 0) {
                    var newSignalTypes = new ObdenixSignalTypes[SignalList.Count];

                    for (int i = 0; i < SignalList.Count; i++) {
                        newSignalTypes[i] = SignalList[i].DefaultType;
                    }

                    // String rules act only on EQ and NE, compared with string.Equals, which is
                    // ordinal and case-sensitive; other operators and null rule values are
                    // ignored.
                    if (Value is string str) {
                        for (int j = 0; j < SignalList.Count; j++) {
                            var signal = SignalList[j];
                            foreach (var item in signal.Rules.ForStrings) {
                                var value = item.Value;
                                if (value is not null) {
                                    if (item.Operator == ObdenixSignalOperator.EQ && str.Equals(value)) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                    else if (item.Operator == ObdenixSignalOperator.NE && !str.Equals(value)) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                }
                            }
                        }
                    }
                    else if (Value is double dbl) {
                        // Rule values are parsed with the invariant culture, so the decimal
                        // separator is '.', and a rule whose value does not parse is skipped. A
                        // NaN Value fails every comparison except NE.
                        for (int j = 0; j < SignalList.Count; j++) {
                            var signal = SignalList[j];
                            foreach (var item in signal.Rules.ForNumbers) {
                                double value;
                                if (double.TryParse(item.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) {
                                    if (item.Operator == ObdenixSignalOperator.LT && dbl < value) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                    else if (item.Operator == ObdenixSignalOperator.LE && dbl <= value) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                    else if (item.Operator == ObdenixSignalOperator.EQ && dbl == value) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                    else if (item.Operator == ObdenixSignalOperator.NE && dbl != value) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                    else if (item.Operator == ObdenixSignalOperator.GE && dbl >= value) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                    else if (item.Operator == ObdenixSignalOperator.GT && dbl > value) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                }
                            }
                        }
                    }
                    else if (Value is bool boolValue) {
                        // bool.TryParse accepts True or False in any letter case; only EQ and NE
                        // are acted on.
                        for (int j = 0; j < SignalList.Count; j++) {
                            var signal = SignalList[j];
                            foreach (var item in signal.Rules.ForBooleans) {
                                bool value;
                                if (bool.TryParse(item.Value, out value)) {
                                    if (item.Operator == ObdenixSignalOperator.EQ && boolValue == value) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                    else if (item.Operator == ObdenixSignalOperator.NE && boolValue != value) {
                                        newSignalTypes[j] = item.Type;
                                    }
                                }
                            }
                        }
                    }
                    else if (Value is not null) {
                        // Any other non-null type is only logged, and a null Value skips all rules
                        // silently; in both cases every lamp keeps its DefaultType.
                        Helpers.LogHelper.Warning("Defined value for property Value of the signal block control is not valid; must be of type string, double or boolean.");
                    }

                    // Computed once here and shared by every lamp that ends up Off.
                    var signalColor = SignalBackground ?? new SolidColorBrush(Colors.White);
                    for (int i = 0; i < SignalList.Count; i++) {
                        var signal = SignalList[i];
                        var type = newSignalTypes[i];

                        // On
                        if (type == ObdenixSignalTypes.On) {

                            // Switching away from Blink stops the storyboard first, because an
                            // active animation takes precedence over the local Opacity set just
                            // below.
                            if (SignalAnimations[i] is not null) {
                                SignalAnimations[i].Stop();
                                SignalAnimations[i] = null;
                            }

                            SignalControls[i].Item2.Opacity = 1;
                            SignalControls[i].Item2.Fill = new SolidColorBrush(signal.Color);
                        }
                        // Off
                        else if (type == ObdenixSignalTypes.Off) {

                            if (SignalAnimations[i] is not null) {
                                SignalAnimations[i].Stop();
                                SignalAnimations[i] = null;
                            }

                            // Opacity 0 hides the inner lamp, so only the ring and its background
                            // fill remain visible.
                            SignalControls[i].Item2.Opacity = 0;
                            // A SolidColorBrush background is copied; any other brush is used
                            // as it is.
                            SignalControls[i].Item2.Fill = signalColor is SolidColorBrush solidSignalColor ? new SolidColorBrush(solidSignalColor.Color) : signalColor;
                        }
                        // Blink
                        else if (type == ObdenixSignalTypes.Blink) {

                            // A new blink starts from the lamp's current visibility: a lit lamp
                            // fades from 1 to 0 and a dark one from 0 to 1. An existing storyboard
                            // is only resumed, not rebuilt, so repeated Value changes that keep
                            // the Blink state do not restart the cycle.
                            if (SignalAnimations[i] is null) {
                                var ellipse = SignalControls[i].Item2;
                                ellipse.Fill = new SolidColorBrush(signal.Color);

                                // The fade waits 300 ms and then runs for 300 ms; AutoReverse
                                // plays it back, and Forever repeats it until another state or
                                // UpdateSignals calls Stop.
                                var animation = new DoubleAnimation() {
                                    From = ellipse.Opacity > 0 ? 1 : 0,
                                    To = ellipse.Opacity > 0 ? 0 : 1,
                                    BeginTime = TimeSpan.FromMilliseconds(300),
                                    Duration = new Duration(TimeSpan.FromMilliseconds(300))
                                };

                                var storyboard = new Storyboard() {
                                    AutoReverse = true,
                                    RepeatBehavior = RepeatBehavior.Forever
                                };

                                storyboard.Children.Add(animation);
                                // The target and property are attached to the storyboard, and its
                                // single child animation inherits them.
                                Storyboard.SetTarget(storyboard, SignalControls[i].Item2);
                                Storyboard.SetTargetProperty(storyboard, new PropertyPath(Ellipse.OpacityProperty));
                                SignalAnimations[i] = storyboard;
                                SignalAnimations[i].Begin();
                            }
                            else {
                                SignalAnimations[i].Resume();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Helpers.LogHelper.Error(ex);
            }
        }

        #endregion // Signals property

        #region Event handler

        /// <summary>
        /// Rebuilds only when no orientation has been chosen yet or the aspect has flipped, for
        /// example a vertical layout becoming wider than tall; resizes that keep the same
        /// orientation are absorbed by the star sizing and the Viewboxes.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            if (SignalVerticalOriented is null 
                || (SignalVerticalOriented.Value && ActualWidth > ActualHeight) 
                || (!SignalVerticalOriented.Value && ActualHeight > ActualWidth)) {
                UpdateSignals();
            }
        }

        #endregion // Event handler

        #region Encode & Decode

        /// <summary>
        /// Replaces each of the four separator characters with its escape sequence, and null
        /// becomes an empty string. Example: "a|b;c" becomes "a&amp;1*!b&amp;4*!c".
        /// </summary>
        public static string Encode(string text) {
            return (text ?? string.Empty)
                .Replace("|", "&1*!")
                .Replace("$", "&2*!")
                .Replace("~", "&3*!")
                .Replace(";", "&4*!");
        }

        /// <summary>
        /// Reverses Encode by replacing each escape sequence with its character, so
        /// Decode(Encode(s)) returns s for any text that does not already contain one of the four
        /// escape sequences.
        /// </summary>
        public static string Decode(string text) {
            return (text ?? string.Empty)
                .Replace("&1*!", "|")
                .Replace("&2*!", "$")
                .Replace("&3*!", "~")
                .Replace("&4*!", ";");
        }

        #endregion // Encode & Decode
    }
}
