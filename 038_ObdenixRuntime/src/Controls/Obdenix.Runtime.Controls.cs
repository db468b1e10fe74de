/*
 * Declares the shared contracts and option enums for the runtime controls: interfaces for chart
 * series, segments, gradients, rounded corners and threshold values, plus enums for gauge layout
 * and orientation, tile transitions, rule, signal and threshold operators, ticker direction, web
 * view mode and authentication, and text orientation. No behavior lives here; the implementing
 * types supply it. Several operator enums carry Description attributes with the symbol or phrase
 * for each member, so code that reads those attributes gets text such as "<=" instead of the
 * member name.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls
{
    internal interface IObdenixChartSeries
    {
        /// <summary>
        /// The argument is an untyped IEnumerable, and nothing in the contract excludes null.
        /// </summary>
        void UpdateFromSpecialSource(IEnumerable newValue);
    }

    internal interface IObdenixGradientHandling
    {
        bool IsGradient { get; set; }
    }
    internal interface IObdenixRoundedCorner
    {
        double CornerRadius { get; set; }
        public RoundedCornersPosition RoundedCornersPosition { get; set; }
    }

    /// <summary>
    /// Unlike IObdenixRoundedCorner, whose radius is a single double, a segment holds a
    /// System.Windows.CornerRadius, which sets each of the four corners separately.
    /// </summary>
    internal interface IObdenixRoundedCornerSegment
    {
        double XData { get; }
        double YData { get; }
        CornerRadius CornerRadius { get; set; }
        RoundedCornersPosition RoundedCornersPosition { get; set; }
        void UpdateCornerRadius();
    }

    internal interface IObdenixSegmentHandling
    {
        ObservableCollection<ChartSegment> ChartSegments { get; }
        /// <summary>
        /// Lets callers check whether ChartSegments has been populated before reading it.
        /// </summary>
        bool ChartSegmentsCreated { get; }
    }

    internal interface IObdenixThresholdValueSegment
    {
        /// <summary>
        /// Threshold values are kept as one string instead of a typed list, so any parsing is left
        /// to the implementer.
        /// </summary>
        string ThresholdValues { get; set; }
    }

    public enum ObdenixLinearGaugeLayouts
    {
        New,
        Legacy,
    }

    public enum ObdenixLinearGaugeOrientation
    {
        Horizontal,
        Vertical
    }

    public enum ObdenixLiveTileGridTransitionEffects
    {
        None,
        Auto,
        Fade,
        Move,
        MoveToLeft,
        MoveToRight,
        MoveToTop,
        MoveToBottom,
        Bounce,
        BounceToLeft,
        BounceToRight,
        BounceToTop,
        BounceToBottom
    }

    /// <summary>
    /// Extends the six comparison operators shared with the signal, template-selector and threshold
    /// enums with three string tests: StartWith, EndsWith and Contains.
    /// </summary>
    public enum ObdenixRuleChangerDataOperators
    {
        [Description("<")]
        LT,
        [Description("<=")]
        LE,
        [Description("==")]
        EQ,
        [Description(">=")]
        GE,
        [Description(">")]
        GT,
        [Description("~=")]
        NE,
        [Description("Start with")]
        StartWith,
        [Description("Ends with")]
        EndsWith,
        [Description("Contains")]
        Contains,
    }

    public enum ObdenixSignalDataTypes
    {
        Number,
        String,
        Boolean
    }

    public enum ObdenixSignalOperator
    {
        [Description("<")]
        LT,
        [Description("<=")]
        LE,
        [Description("==")]
        EQ,
        [Description(">=")]
        GE,
        [Description(">")]
        GT,
        [Description("~=")]
        NE
    }

    public enum ObdenixSignalTypes
    {
        Off, On, Blink
    }

    /// <summary>
    /// Has the same six members and descriptions as ObdenixSignalOperator and
    /// ThresholdValueOperator, but is internal.
    /// </summary>
    internal enum ObdenixTemplateSelectorRuleOperators
    {
        [Description("<")]
        LT,
        [Description("<=")]
        LE,
        [Description("==")]
        EQ,
        [Description(">=")]
        GE,
        [Description(">")]
        GT,
        [Description("~=")]
        NE
    }

    public enum ObdenixTextTickerDirections
    {
        Left, Right
    }

    public enum ObdenixWebViewModes
    {
        Phone, Desktop
    }

    public enum ObdenixXamlNameSearch
    {
        None, All, Root
    }

    /// <summary>
    /// None is the zero value of this enum, so an uninitialized RoundedCornersPosition field holds
    /// None.
    /// </summary>
    public enum RoundedCornersPosition
    {
        None,
        Auto, 
        All, 
        Top, 
        Bottom, 
        Left,
        Right,
    }

    public enum SfGaugeHeaderAlignment
    {
        Left, Right, Center, Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight
    }

    public enum TextBlockOrientations
    {
        Vertical, Horizontal, HorizontalMirrored
    }

    public enum ThresholdValueOperator
    {
        [Description("<")]
        LT,
        [Description("<=")]
        LE,
        [Description("==")]
        EQ,
        [Description(">=")]
        GE,
        [Description(">")]
        GT,
        [Description("~=")]
        NE
    }

    public enum WebViewAuthenticationType
    {
        Unauthorized, JsFormAuth, BasicAuth, WindowsAuth
    }

    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);

    public interface IScriptCallProgressControl
    {
        /// <summary>
        /// This is a Visibility instead of a bool, so an implementer can tell Hidden from
        /// Collapsed.
        /// </summary>
        Visibility Executing
        {
            get;
            set;
        }
    }
}
