/*
 * Holds the library-wide look and behaviour settings as public static fields: flags, hues,
 * paddings and sizes. It also holds shapes, pens, brushes and cursors, built from those settings
 * by private Make factories during type initialization. Static field initializers run in
 * declaration order, so each factory reads sizes declared above its own field, and derived sizes
 * copy their inputs once. Assigning a size later does not rebuild the shapes or derived values
 * that used it. The shape fragments are relative path-markup strings made through PathData. Each
 * moves the pen by a fixed net offset, so callers can splice it into an outline.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public static class Constants
    {
        /// <summary>
        /// Builds the zigzag edge from three relative line segments. With width 6 and height 12 the
        /// points are (6,3), (-12,6) and (6,3): out 6, back 12 past the start, then out 6 again.
        /// The net move is (0,12), straight down by the full height.
        /// </summary>
        private static JaggedTeethPathInfo MakeJaggedTeeth()
        {
            // Height of the jagged path.
            var height = Constants.JaggedTeethHeight;
            // Width of the jagged path.
            var width = Constants.JaggedTeethWidth;

            var teethPath = PathData.LineTo(new Point(width, height * 0.25), new Point(-width * 2, height * 0.5), new Point(width, height * 0.25));

            return new JaggedTeethPathInfo(width, height, teethPath);
        }

        /// <summary>
        /// Builds the concave corner arcs with both radii equal to CornerRadius, no rotation, and
        /// large-arc and sweep flags of 0. With radius 8, the left arc ends at (-8,8) and the right
        /// arc at (8,8), relative to the pen.
        /// </summary>
        private static InsideCornerPathInfo MakeInsideCorners()
        {
            // Minimum radius of any block.
            var radius = Constants.CornerRadius;

            var cornerLeft = PathData.Arc("a", "0 0,0", radius, new Point(-radius, radius));
            var cornerRight = PathData.Arc("a", "0 0,0", radius, new Point(radius, radius));

            return new InsideCornerPathInfo(radius, cornerLeft, cornerRight);
        }

        /// <summary>
        /// Builds the four convex corner arcs, all with sweep flag 1, which turns the opposite way
        /// to the inside corners. Each arc moves the pen by the radius on both axes. With radius 8,
        /// top-right goes (8,8), bottom-left (-8,-8) and bottom-right (-8,8).
        /// </summary>
        private static OutsideCornerPathInfo MakeOutsideCorners()
        {
            // Minimum radius of any block.
            var radius = Constants.CornerRadius;

            // The top-left piece first moves down by the radius without drawing, then arcs by
            // (8,-8). It can therefore open a path, and it ends level with the original start
            // point, 8 units to the right.
            var cornerTopLeft = PathData.MoveBy(0, radius) + PathData.Arc("a", "0 0,1", radius, new Point(radius, -radius));
            var cornerTopRight = PathData.Arc("a", "0 0,1", radius, new Point(radius, radius));
            var cornerBottomLeft = PathData.Arc("a", "0 0,1", radius, new Point(-radius, -radius));
            var cornerBottomRight = PathData.Arc("a", "0 0,1", radius, new Point(-radius, radius));

            return new OutsideCornerPathInfo(radius, cornerTopLeft, cornerTopRight, cornerBottomLeft, cornerBottomRight);
        }

        /// <summary>
        /// Builds the connection tab as one path going up and one going down. Each is a cubic curve
        /// followed by a smooth curve that returns to the starting column.
        /// </summary>
        private static PuzzleTabPathInfo MakePuzzleTab()
        {
            // Width of the visual indicator of a connection.
            var width = Constants.TabWidth;
            // Height of the visual indicator of a connection.
            var height = Constants.TabHeight;

            // Worked for the default 8 by 15 tab going up (u = -1, d = 1): half height 7.5, tab_c0
            // 10, tab_c1 8, tab_s0 2.5. The first curve ends at (-8,-7.5) relative to the start,
            // and the smooth curve ends (8,-7.5) further on. The net move is (0,-15), one tab
            // height, and the down path mirrors this to (0,15).
            string makeMainPath(bool up)
            {
                var u = up ? -1 : 1; // Up or down from center point.
                var d = -u; // Up or down from center point.

                // Added to the half height for the first control point, and used on its own for
                // the smooth curve's control point. Larger values push those control points
                // further out.
                var bulge = 2.5;
                var halfOfHeight = height / 2;
                var tab_c0 = halfOfHeight + bulge;
                var tab_c1 = halfOfHeight + 0.5;
                var tab_s0 = bulge;

                var point2 = PathData.Point(-width, 0 + u * halfOfHeight);
                var point3 = PathData.Point(width, 0 + u * halfOfHeight);

                // Lowercase c and s are relative commands. s mirrors the previous curve's second
                // control point, so it takes only one control point and the end point.
                var path = PathData.Curve("c", PathData.Point(0, 0 + u * tab_c0), PathData.Point(-width, 0 + d * tab_c1), point2);
                path += PathData.Curve("s", PathData.Point(width, 0 + d * tab_s0), point3);

                return path;
            }

            var upPath = makeMainPath(true);
            var downPath = makeMainPath(false);

            return new PuzzleTabPathInfo(width, height, upPath, downPath);
        }

        /// <summary>
        /// Builds the statement notch as a trapezoid dip. With width 15 and innerWidth 3,
        /// outerWidth is (15 - 3) / 2 = 6. The right-going path is (6,4), (3,0), (6,-4): down 4 on
        /// a slope, flat for 3, back up 4, for a net move of (15,0). The left path mirrors it to
        /// (-15,0).
        /// </summary>
        private static NotchPathInfo MakeNotch()
        {
            // Width of the path's inner edge.
            var innerWidth = 3;

            // Width of notch.
            var width = Constants.NotchWidth;
            // Height of notch.
            var height = Constants.NotchHeight;

            // Splits the width not used by the flat bottom evenly between the two slopes.
            // innerWidth must stay below NotchWidth, or outerWidth turns negative.
            var outerWidth = (width - innerWidth) / 2;

            string makeMainPath(int dir)
            {
                return PathData.LineTo(new Point(dir * outerWidth, height), new Point(dir * innerWidth, 0), new Point(dir * outerWidth, -height));
            }

            var pathRight = makeMainPath(1);
            var pathLeft = makeMainPath(-1);

            return new NotchPathInfo(width, height, pathRight, pathLeft);
        }

        /// <summary>
        /// The pens and brushes built here are frozen. In WPF that makes them read-only and usable
        /// from any thread, so one static instance can be shared by every block that draws with it.
        /// </summary>
        private static Pen MakePenOutlineSelected()
        {
            var pen = new Pen
            {
                Brush = Brushes.DarkOrange,
                Thickness = 3,
            };

            pen.Freeze();

            return pen;
        }

        /// <summary>
        /// Called twice: with thickness 2 for PenNonCandidate and with 3 for PenNonCandidate2.
        /// </summary>
        private static Pen MakePenNonCandidate(double thickness = 2)
        {
            var pen = new Pen
            {
                Brush = Brushes.Red,
                Thickness = thickness
            };

            pen.Freeze();

            return pen;
        }

        private static Brush MakeBrushInsertionMarker()
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A3A3A3"));

            brush.Freeze();

            return brush;
        }

        private static Brush MakeBrushMenuItem()
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#131313"));

            brush.Freeze();

            return brush;
        }

        private static Brush MakeBrushErrorBackground()
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFAAAA"));

            brush.Freeze();

            return brush;
        }

        private static Cursor MakeCursorHandOpen()
        {
            return Constants.MakeCursor("HandOpen.cur");
        }

        private static Cursor MakeCursorHandClosed()
        {
            return Constants.MakeCursor("HandClosed.cur");
        }

        private static Cursor MakeCursorHandDelete()
        {
            return Constants.MakeCursor("HandDelete.cur");
        }

        /// <summary>
        /// Loads an embedded resource named Obdenix.BuildingBlocks.Resources.Media followed by the
        /// file name, for example Obdenix.BuildingBlocks.Resources.Media.HandOpen.cur. The resource
        /// must be embedded in this assembly under exactly that name.
        /// </summary>
        private static Cursor MakeCursor(string fileName)
        {
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream($"Obdenix.BuildingBlocks.Resources.Media.{fileName}"))
            {
                return new Cursor(stream);
            }
        }

        /// <summary>
        /// Tags of block context-menu items, as the variable blocks set them.
        /// </summary>
        public static class ContextMenuActionId
        {
            public const string CreateOppositeBlock = "CREATEOPPOSITEBLOCK";
        }

        // Type keys of the product blocks that name their key through TypeNameAttribute; each is the block's own type name.
        public const string TypeKeyPbTimerStop = "pb_timer_stop";
        public const string TypeKeyPbTimerStart = "pb_timer_start";
        public const string TypeKeyPbTimerIsEnabled = "pb_timer_is_enabled";
        public const string TypeKeyPbTextBuild = "pb_text_build";
        public const string TypeKeyPbSipCall = "pb_sip_call";
        public const string TypeKeyPbSipDeclineCall = "pb_sip_declinecall";
        public const string TypeKeyPbSendScreenVideoControlOneDrive = "pb_send_screen_video_control_one_drive";
        public const string TypeKeyPbSendScreenVideoControlEmail = "pb_send_screen_video_control_email";
        public const string TypeKeyPbSendScreenVideoControlEmailInBody = "pb_send_screen_video_control_email_in_body";
        public const string TypeKeyPbScreenVideoControlAsBase64 = "pb_screen_video_control_to_base64";

        public static string XmlNamespace = "http://schemas.obdenix.com/buildingblocks/xml";
        public static bool ShowIndicatorForNonCandidate = true;
        public static bool ConvertUnknownBlockAttributesIntoBlockState = true;
        public static bool UseOptionCaseInsensitiveForTryGetValueInBlockState = true;
        public static bool ShowRadar = false;
        public static bool ShowInfo = false;
        public static bool ShowRowLines = false;
        public static bool ShowElementLines = false;
        public static bool ShowBackground = false;
        public static bool ShowConnectionPoints = false;
        public static bool ShowFieldLabelBackground = false;
        public static bool ShowRippleAnimationWhenCanvasClicked = false;
        public static double NoPadding = 0;
        public static uint BlocksHueGetList = 19;
        public static uint BlocksHueSetList = 19;
        public static uint BlocksHueListRelated = 48;
        public static uint BlocksHueGlobalVariables = 34;
        public static uint BlocksHuePersonalFunctions = 230;
        public static uint BlocksHueObdenixRuntime = 258;
        public static uint BlocksHueBrushControl = 135;
        public static uint BlocksHueLocalVariables = 212;
        public static uint BlocksHueLogic = 188;
        public static uint BlocksHueLoops = 176;
        public static uint BlocksHueMath = 200;
        public static uint BlocksHueText = 160;
        public static uint BlocksHueDate = 70;
        public static uint BlocksHueControls = 282;
        public static uint BlocksHueFunctions = 340;
        public static double ColourHsvSaturation = 0.75;
        public static double ColourHsvValue = 0.62;
        public static Color BlockErrorColor = Colors.Red;
        public static Color BlockErrorStripeColor = Colors.Crimson;
        public static double BlockErrorStripedBackgroundWidth = 10;
        public static double BlockErrorStripedBackgroundTickness = 1;
        public static Color BlockDisableColor = (Color)ColorConverter.ConvertFromString("#AAAAAA");
        /// <summary>
        /// Derived from BlockDisableColor at type initialization. Reassigning BlockDisableColor
        /// later leaves the secondary and tertiary colours unchanged.
        /// </summary>
        public static Color BlockDisableSecondaryColour = ColorHelper.CreateSecondaryColour(BlockDisableColor);
        public static Color BlockDisableTertiaryColour = ColorHelper.CreateTertiaryColour(BlockDisableColor);
        public static Color BlockDisableStripeColor = (Color)ColorConverter.ConvertFromString("#CCCC00");
        public static double BlockDisableStripedBackgroundWidth = 10;
        public static double BlockDisableStripedBackgroundTickness = 1;
        public static string VariableRenameID = "VARIABLE_RENAME";
        public static string VariableDeleteID = "VARIABLE_DELETE";
        public static string ContinueStatement = "goto continue\n";
        public static bool ShowHumanReadableCollapseText = true;
        public static int CollapsedMaxChars = 30;
        public static string CollapsedInputName = "COLLAPSED_INPUT_NAME";
        public static string CollapsedFieldName = "COLLAPSED_FIELD_NAME";
        public static double OffsetXToAvoidSelectionCutOff = 3;
        public static double OffsetYToAvoidSelectionCutOff = 3;
        public static double MinRowHeight = 18;
        public static double MinBlockWidth = 12;
        public static double MinBlockHeight = 24;
        public static double SmallPadding = 3;
        public static double MediumPadding = 5;
        public static double MediumLargePadding = 8;
        public static double LargePadding = 10;
        public static double JaggedTeethWidth = 6;
        public static double JaggedTeethHeight = 12;
        /// <summary>
        /// Needs JaggedTeethWidth and JaggedTeethHeight declared above it. If this field were moved
        /// higher, the factory would read the default 0 for both.
        /// </summary>
        public static JaggedTeethPathInfo JaggedTeeth = Constants.MakeJaggedTeeth();
        public static double CornerRadius = 8;
        /// <summary>
        /// Both corner sets read CornerRadius, declared just above. Reassigning CornerRadius
        /// afterwards does not rebuild them.
        /// </summary>
        public static InsideCornerPathInfo InsideCorners = Constants.MakeInsideCorners();
        public static OutsideCornerPathInfo OutsideCorners = Constants.MakeOutsideCorners();
        public static double TabWidth = 8;
        public static double TabHeight = 15;
        public static double TabOffsetFromTop = 0;
        public static double TabOffsetFromTopForMarker = 5;
        /// <summary>
        /// Copies the top marker offset, 5, at initialization rather than tracking it.
        /// </summary>
        public static double TabOffsetFromBottomForMarker = TabOffsetFromTopForMarker;
        /// <summary>
        /// Reads TabWidth 8 and TabHeight 15, declared above.
        /// </summary>
        public static PuzzleTabPathInfo PuzzleTab = Constants.MakePuzzleTab();
        public static double NotchWidth = 15;
        public static double NotchHeight = 4;
        public static double NotchOffsetLeft = 15;
        /// <summary>
        /// The left and right notch paddings both copy MediumPadding, 5.
        /// </summary>
        public static double NotchPaddingLeft = MediumPadding;
        public static double NotchPaddingRight = MediumPadding;
        /// <summary>
        /// Reads NotchWidth 15 and NotchHeight 4, declared above.
        /// </summary>
        public static NotchPathInfo Notch = Constants.MakeNotch();
        public static double TopRowMinHeight = MediumPadding;
        public static double TopRowPrecedesStatementMinHeight = LargePadding;
        public static double BottomRowMinHeight = MediumPadding;
        public static double BottomRowFreeHeight = 2.5;
        /// <summary>
        /// LargePadding 10 plus 1, giving 11.
        /// </summary>
        public static double BottomRowAfterStatementMinHeight = LargePadding + 1.0;
        public static double DummyInputMinHeight = TabHeight;
        public static double StatementInputPaddingLeft = 20;
        public static double StatementInputNotchOffset = Constants.NotchOffsetLeft;
        /// <summary>
        /// Notch offset 15 plus notch width 15 plus 1 gives 31.
        /// </summary>
        public static double StatementInputEmptyWidth = StatementInputNotchOffset + NotchWidth + 1;
        public static double StatementInputEmptyHeight = MinBlockHeight;
        public static double InlineInputEmptyWidth = 20;
        public static double InlineInputEmptyHeight = 27.5;
        public static double InlineInputTabOffsetFromTop = 5.5;
        public static double ExternalInputEmptyWidth = TabWidth;
        /// <summary>
        /// TabOffsetFromTop 0 plus TabHeight 15 gives 15.
        /// </summary>
        public static double ExternalInputEmptyHeight = Constants.TabOffsetFromTop + Constants.TabHeight;
        public static double ExternalInputOffsetY = -5;
        public static double ConnectionSpacing = 0.5;
        public static double SnapRadius = 28;
        public static double BumpDelay = 250;
        public static double BumpRandomness = 12;
        /// <summary>
        /// Created once during type initialization and shared by every caller. The pens and custom
        /// brushes are frozen, so they can't be changed in place.
        /// </summary>
        public static Pen PenOutlineSelected = Constants.MakePenOutlineSelected();
        public static Pen PenNonCandidate = Constants.MakePenNonCandidate(2);
        public static Pen PenNonCandidate2 = Constants.MakePenNonCandidate(3);
        /// <summary>
        /// Brushes.Red is a predefined WPF brush and is already frozen.
        /// </summary>
        public static Brush BrushNonCandidate = Brushes.Red;
        public static Brush BrushInsertionMarker = Constants.MakeBrushInsertionMarker();
        public static Brush BrushMenuItem = Constants.MakeBrushMenuItem();
        public static Brush BrushErrorBackground = Constants.MakeBrushErrorBackground();
        public static Cursor CursorHandOpen = Constants.MakeCursorHandOpen();
        public static Cursor CursorHandClosed = Constants.MakeCursorHandClosed();
        public static Cursor CursorHandDelete = Constants.MakeCursorHandDelete();
        public static double DebugConnectionPointRadius = 2.5;
        public static double DebugConnectionCircleRadius = 4;
        public static Brush DebugConnectionBrushValue = Brushes.DeepPink;
        public static Brush DebugConnectionBrushStatement = Brushes.Goldenrod;
    }
}
