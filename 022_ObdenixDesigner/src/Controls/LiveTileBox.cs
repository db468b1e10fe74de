/*
 * Shows a list of live tiles one at a time inside a WPF grid and steps to the next tile on a
 * timer, with a fade or slide transition. UpdateTiles turns each LiveTileInfo into a hidden
 * LiveTileGrid filled with controls built from its models, and collects those grids into Tiles.
 * UpdateTile then picks Tiles[CurrentTileIndex], raises its z-order and runs the transition set by
 * the tile's effect, or a random one for Auto. Start stores a callback, shows the first tile and
 * may start a DispatcherTimer whose ticks advance the index. Stop drops the callback and the timer
 * and goes back to the first tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Controls;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// PrevTile and CurrentTileIndex carry the position between timer ticks, so every tile switch
    /// goes through UpdateTile, which keeps both in step.
    /// </summary>
    internal class LiveTileBox : TemplateControl
    {
        #region Properties

        /// <summary>
        /// Gets or sets the time in milliseconds till the next live tile gets current.
        /// </summary>
        public int Duration
        {
            get { return (int)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Duration"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(nameof(Duration),
            typeof(int), typeof(LiveTileBox),
            new PropertyMetadata(3000, OnDurationPropertyChanged));

        /// <summary>
        /// Static property-changed callback required by the dependency property system; it forwards
        /// the old and new values to the instance's overridable handler.
        /// </summary>
        private static void OnDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LiveTileBox)d).OnDurationChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Called when <see cref="Duration"/> property changed.
        /// </summary>
        /// <param name="oldValue">Old value of the property</param>
        /// <param name="newValue">New value of the property</param>
        protected virtual void OnDurationChanged(int oldValue, int newValue)
        {
            // Before the template is applied there are no tiles to reset, so a changed Duration is
            // only stored.
            if (TemplateApplied == true)
            {
                UpdateDuration(newValue);
            }
        }

        /// <summary>
        /// Gets a reference to the layout root panel.
        /// </summary>
        protected Grid LayoutRoot { get; set; }

        /// <summary>
        /// Holds the LiveTileGrid children of LayoutRoot in display order; CurrentTileIndex and the
        /// z-index reset work on this list, not on LayoutRoot.Children.
        /// </summary>
        protected List<LiveTileGrid> Tiles { get; set; } = new List<LiveTileGrid>();

        /// <summary>
        /// Gets or sets the index of the current tile.
        /// </summary>
        protected int CurrentTileIndex { get; set; }

        /// <summary>
        /// Gets or sets the previous shown tile.
        /// </summary>
        protected LiveTileGrid PrevTile { get; set; }

        /// <summary>
        /// Callback run at the start of every UpdateTile call, including resets; Start sets it and
        /// Stop clears it.
        /// </summary>
        protected Action TileChangedAction { get; set; }

        /// <summary>
        /// Gets or sets the tile timer.
        /// </summary>
        protected System.Windows.Threading.DispatcherTimer TileTimer { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="LiveTileBox"/> class.
        /// </summary>
        static LiveTileBox()
        {
            // Makes WPF look up this control's default style by its own type rather than by the
            // base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LiveTileBox),
                new FrameworkPropertyMetadata(typeof(LiveTileBox)));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize control elements after the template has been applied.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // LayoutRoot is the grid that receives every tile; UpdateTiles dereferences it, so the
            // template must contain a Grid named LayoutRoot.
            LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;
        }

        /// <inheritdoc />
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // Passing null clears any tiles built earlier and adds none; tiles appear only when a
            // caller passes a collection.
            UpdateTiles(null);
        }

        /// <summary>
        /// Updates the duration.
        /// </summary>
        /// <param name="duration">New value of duration</param>
        protected virtual void UpdateDuration(int duration)
        {
            // Durations from 1 to 999 ms are raised to 1000; setting the property runs this
            // handler again with 1000, which then takes the else branch. Zero and negative values
            // are kept as they are.
            if (duration > 0 && duration < 1000)
            {
                Duration = 1000;
            }
            else
            {
                // Any accepted duration change jumps back to the first tile, so a running sequence
                // starts over.
                UpdateTile(true);
            }
        }

        /// <summary>
        /// Updates live tiles.
        /// </summary>
        /// <param name="tiles">Live tiles to display</param>
        public void UpdateTiles(LiveTileInfoCollection tiles)
        {
            if (TemplateApplied == true)
            {
                // Both the list and the panel are emptied together so that Tiles never points at
                // grids that are no longer shown.
                if (Tiles.Count > 0)
                {
                    Tiles.Clear();

                    LayoutRoot.Children.Clear();
                }

                // A null or empty collection leaves the box empty and never calls UpdateTile.
                if ((tiles?.Count ?? 0) > 0)
                {
                    foreach (LiveTileInfo tile in tiles)
                    {
                        // Each grid starts hidden; only the transition code makes a tile visible.
                        LiveTileGrid element = new LiveTileGrid()
                        {
                            Visibility = Visibility.Hidden, TransitionEffect = tile.TransitionEffect
                        };

                        // A background image with a non-blank path takes priority. The colour
                        // string is used only when there is no image, and a blank colour leaves
                        // the grid's default background.
                        if (tile.BackgroundImageResource == null || tile.BackgroundImageResource.Path.IsNullOrWhiteSpace())
                        {
                            if (tile.Background.IsNullOrWhiteSpace() == false)
                            {
                                // The colour is parsed from its string form, for example a named
                                // colour, so an unparseable value throws here and stops the
                                // rebuild.
                                element.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(tile.Background));
                            }
                        }
                        else
                        {
                            element.BackgroundImageOpacity = tile.BackgroundImageOpacity;
                            element.BackgroundImageStretch = tile.BackgroundImageStretch;
                            element.BackgroundImageResource = tile.BackgroundImageResource;
                        }

                        foreach (ControlInfo model in tile.Controls)
                        {
                            // Each control model builds its own element, which becomes a child of
                            // the tile grid.
                            element.Children.Add(model.CreateControlFromModel());
                        }

                        LayoutRoot.Children.Add(element);
                    }

                    // Second pass over all panel children: it hides every element and adds only
                    // LiveTileGrid instances to Tiles, in panel order.
                    foreach (UIElement element in LayoutRoot.Children.Cast<UIElement>())
                    {
                        element.Visibility = Visibility.Hidden;

                        if (element is LiveTileGrid tileElement)
                        {
                            Tiles.Add(tileElement);
                        }
                    }

                    if (Tiles.Count > 0)
                    {
                        // Shows the first tile straight away and sets CurrentTileIndex to 1.
                        UpdateTile(true);
                    }
                }
            }
            else
            {
                // Without a template there is no LayoutRoot, so the template is applied and the
                // tiles argument is not used in this call.
                ApplyTemplate();
            }
        }

        /// <summary>
        /// Updates the current tile.
        /// </summary>
        /// <param name="reset">Whether to show the first tile again</param>
        protected virtual void UpdateTile(bool reset)
        {
            try
            {
                // A failing callback is logged and must not stop the tile switch.
                TileChangedAction?.Invoke();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            // With no tiles there is nothing to show, but the callback above has still run.
            if (Tiles.Count == 0)
            {
                return;
            }

            // A single tile never animates: every call, timer tick or reset, shows Tiles[0]
            // without a transition.
            if (Tiles.Count == 1 || reset)
            {
                CurrentTileIndex = 1;
                // If Tiles[0] is already the visible previous tile, ShowNextTile first hides it
                // and then shows it again, so it ends up visible. The index is set to 1, so the
                // next tick shows Tiles[1].
                ShowNextTile(PrevTile, Tiles[0]);
                PrevTile = Tiles[0];
                return;
            }
            else
            {
                // Wraps around after the last tile. For example, with 3 tiles the index runs 1, 2,
                // then 3 becomes 0.
                if (CurrentTileIndex < 0 || CurrentTileIndex >= Tiles.Count)
                {
                    CurrentTileIndex = 0;
                }

                LiveTileGrid nextTile = Tiles[CurrentTileIndex];

                // The incoming tile is given z-index 2 and the outgoing one 1, so a sliding or
                // overlaying tile draws above the one it replaces.
                ResetTileZIndex(PrevTile, nextTile);

                if (nextTile != null)
                {
                    LiveTileInfoTransitionEffects transitionEffect = nextTile.TransitionEffect;

                    // Auto draws a number in 0..9999: values up to 3000 give Fade, 3001..6000 give
                    // Move, and the rest give Bounce.
                    if (transitionEffect == LiveTileInfoTransitionEffects.Auto)
                    {
                        transitionEffect = GetRandomValueOf(10000, new[] { 3000, 6000, 10000}, new[] {
                            LiveTileInfoTransitionEffects.Fade,
                            LiveTileInfoTransitionEffects.Move,
                            LiveTileInfoTransitionEffects.Bounce});
                    }

                    if (transitionEffect == LiveTileInfoTransitionEffects.Fade)
                    {
                        ShowNextTileWithFadeAnimation(PrevTile, nextTile);
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.Move)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, easingFunction: null);
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.MoveToLeft)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, MoveDirectionAnimations.Left, easingFunction: null);
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.MoveToRight)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, MoveDirectionAnimations.Right, easingFunction: null);
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.MoveToTop)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, MoveDirectionAnimations.Top, easingFunction: null);
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.MoveToBottom)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, MoveDirectionAnimations.Bottom, easingFunction: null);
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.Bounce)
                    {
                        // Random bounce style: values up to 5000 give a BounceEase with two
                        // bounces, and higher values give an ElasticEase with two oscillations.
                        // The direction and move type are then chosen at random by the overload.
                        IEasingFunction easingFunction = GetRandomValueOf(10000, new[] {
                        5000, 10000},
                        new IEasingFunction[] {
                        new BounceEase { EasingMode = EasingMode.EaseInOut, Bounces = 2, Bounciness = 4 },
                        new ElasticEase { EasingMode = EasingMode.EaseInOut, Oscillations = 2, Springiness = 4 } });

                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, easingFunction);
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.BounceToLeft)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, MoveDirectionAnimations.Left, new BounceEase { EasingMode = EasingMode.EaseInOut, Bounces = 2, Bounciness = 4 });
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.BounceToRight)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, MoveDirectionAnimations.Right, new BounceEase { EasingMode = EasingMode.EaseInOut, Bounces = 2, Bounciness = 4 });
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.BounceToTop)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, MoveDirectionAnimations.Top, new BounceEase { EasingMode = EasingMode.EaseInOut, Bounces = 2, Bounciness = 4 });
                    }
                    else if (transitionEffect == LiveTileInfoTransitionEffects.BounceToBottom)
                    {
                        ShowNextTileWithMoveAnimation(PrevTile, nextTile, MoveDirectionAnimations.Bottom, new BounceEase { EasingMode = EasingMode.EaseInOut, Bounces = 2, Bounciness = 4 });
                    }
                    else
                    {
                        // Effects not listed above switch tiles with no animation.
                        ShowNextTile(PrevTile, nextTile);
                    }
                }

                // Advanced after the transition starts; the wrap check above corrects an index
                // that has run past the end on the next tick.
                PrevTile = nextTile;
                CurrentTileIndex++;
            }
        }

        /// <summary>
        /// Starts displaying live tiles.
        /// </summary>
        /// <param name="duration">Time in milliseconds till the next tile gets current</param>
        /// <param name="tileChangedAction">An action that updates the time line</param>
        public void Start(int duration, Action tileChangedAction)
        {
            TileChangedAction = tileChangedAction;

            // Setting the property may clamp it to 1000 and already reset to the first tile
            // through OnDurationChanged.
            Duration = duration;
            // The reset runs the new callback at once and shows Tiles[0], so the first tick moves
            // on to Tiles[1].
            UpdateTile(true);

            // No timer is created for a single tile or a non-positive duration; the first tile
            // simply stays.
            if (Tiles.Count > 1 && Duration > 0)
            {
                TileTimer = new System.Windows.Threading.DispatcherTimer();
                TileTimer.Tick += OnTileTimerTick;
                // The interval comes from the argument, not from the possibly clamped Duration
                // property.
                TileTimer.Interval = TimeSpan.FromMilliseconds(duration);
                TileTimer.Start();
            }
        }

        /// <summary>
        /// Stops displaying live tiles.
        /// </summary>
        public void Stop()
        {
            // The callback is cleared before the reset below, so stopping does not fire it one
            // more time.
            TileChangedAction = null;

            if (TileTimer != null)
            {
                TileTimer.Stop();
                TileTimer = null;
            }

            // Hides the current tile and shows Tiles[0] again with no animation.
            UpdateTile(true);
        }

        private void OnTileTimerTick(object sender, object e)
        {
            // Each tick moves one step forward and never resets.
            UpdateTile(false);
        }

        private void ShowNextTile(LiveTileGrid prevTile, LiveTileGrid nextTile)
        {
            // The outgoing tile is hidden and its opacity and transform are cleared only if it is
            // currently shown.
            if (prevTile != null && prevTile.Visibility == Visibility.Visible)
            {
                ResetTileProperties(prevTile);
            }

            if (nextTile != null && nextTile.Visibility != Visibility.Visible)
            {
                nextTile.Visibility = Visibility.Visible;
            }
        }

        private void ShowNextTileWithMoveAnimation(LiveTileGrid prevTile, LiveTileGrid nextTile, IEasingFunction easingFunction)
        {
            // Move type: values up to 5000 give MoveOut and higher values give Overlay. Direction:
            // up to 3000 Top, up to 6000 Bottom, up to 8000 Left, otherwise Right.
            MoveTypeAnimations moveType = GetRandomValueOf(10000, new[] { 5000, 10000}, new[] { MoveTypeAnimations.MoveOut, MoveTypeAnimations.Overlay});
            MoveDirectionAnimations moveDirection = GetRandomValueOf(10000, new[] {
            3000, 6000, 8000, 10000},
            new[] {
            MoveDirectionAnimations.Top, MoveDirectionAnimations.Bottom, MoveDirectionAnimations.Left, MoveDirectionAnimations.Right});

            ShowNextTileWithMoveAnimation(prevTile, nextTile, moveType, moveDirection, easingFunction);
        }

        private void ShowNextTileWithMoveAnimation(LiveTileGrid prevTile, LiveTileGrid nextTile, MoveDirectionAnimations moveDirection, IEasingFunction easingFunction)
        {
            // Same MoveOut/Overlay choice as the overload above, with the direction fixed by the
            // caller.
            MoveTypeAnimations moveType = GetRandomValueOf(10000, new[] { 5000, 10000}, new[] { MoveTypeAnimations.MoveOut, MoveTypeAnimations.Overlay});

            ShowNextTileWithMoveAnimation(prevTile, nextTile, moveType, moveDirection, easingFunction);
        }

        private void ShowNextTileWithMoveAnimation(LiveTileGrid prevTile, LiveTileGrid nextTile, MoveTypeAnimations moveType, MoveDirectionAnimations moveDirection, IEasingFunction easingFunction)
        {
            if (moveType == MoveTypeAnimations.Overlay)
            {
                // With Overlay the old tile stays visible under the new one until the slide ends,
                // so a fully transparent new tile falls back to MoveOut.
                if (nextTile.Background is SolidColorBrush backgroundBrush &&
                    backgroundBrush.Color == Colors.Transparent)
                {
                    moveType = MoveTypeAnimations.MoveOut;
                }
            }

            nextTile.Visibility = Visibility.Visible;

            // MoveOut slides both tiles over one control width or height in 1000 ms. For example,
            // with Top the old tile goes from 0 to -ActualHeight while the new one comes from
            // +ActualHeight to 0. The old tile is reset when its animation completes.
            if (moveType == MoveTypeAnimations.MoveOut)
            {
                if (moveDirection == MoveDirectionAnimations.Top)
                {
                    AnimationHelper.MoveY(prevTile, 0.0, -ActualHeight, 1000, easingFunction, (s, e) => { ResetTileProperties(prevTile); });
                    AnimationHelper.MoveY(nextTile, ActualHeight, 0.0, 1000, easingFunction, null);
                }
                else if (moveDirection == MoveDirectionAnimations.Bottom)
                {
                    AnimationHelper.MoveY(prevTile, 0.0, ActualHeight, 1000, easingFunction, (s, e) => { ResetTileProperties(prevTile); });
                    AnimationHelper.MoveY(nextTile, -ActualHeight, 0.0, 1000, easingFunction, null);
                }
                else if (moveDirection == MoveDirectionAnimations.Left)
                {
                    AnimationHelper.MoveX(prevTile, 0.0, -ActualWidth, 1000, easingFunction, (s, e) => { ResetTileProperties(prevTile); });
                    AnimationHelper.MoveX(nextTile, ActualWidth, 0.0, 1000, easingFunction, null);
                }
                else if (moveDirection == MoveDirectionAnimations.Right)
                {
                    AnimationHelper.MoveX(prevTile, 0.0, ActualWidth, 1000, easingFunction, (s, e) => { ResetTileProperties(prevTile); });
                    AnimationHelper.MoveX(nextTile, -ActualWidth, 0.0, 1000, easingFunction, null);
                }
            }
            else if (moveType == MoveTypeAnimations.Overlay)
            {
                // Overlay moves only the new tile in from the edge. The old tile stays still
                // underneath and is hidden when the slide finishes.
                if (moveDirection == MoveDirectionAnimations.Top)
                {
                    AnimationHelper.MoveY(nextTile, ActualHeight, 0.0, 1000, easingFunction, (s, e) => { ResetTileProperties(prevTile); });
                }
                else if (moveDirection == MoveDirectionAnimations.Bottom)
                {
                    AnimationHelper.MoveY(nextTile, -ActualHeight, 0.0, 1000, easingFunction, (s, e) => { ResetTileProperties(prevTile); });
                }
                else if (moveDirection == MoveDirectionAnimations.Left)
                {
                    AnimationHelper.MoveX(nextTile, ActualWidth, 0.0, 1000, easingFunction, (s, e) => { ResetTileProperties(prevTile); });
                }
                else if (moveDirection == MoveDirectionAnimations.Right)
                {
                    AnimationHelper.MoveX(nextTile, -ActualWidth, 0.0, 1000, easingFunction, (s, e) => { ResetTileProperties(prevTile); });
                }
            }
            else
            {
                ShowNextTile(prevTile, nextTile);
            }
        }

        private void ShowNextTileWithFadeAnimation(LiveTileGrid prevTile, LiveTileGrid nextTile)
        {
            if (prevTile != null && prevTile.Visibility == Visibility.Visible)
            {
                // The old tile fades out over 1000 ms and is reset afterwards, so it returns to
                // full opacity once hidden.
                AnimationHelper.FadeOut(prevTile, 1000, 0, (s, e) => { ResetTileProperties(prevTile); });
            }

            if (nextTile != null && nextTile.Visibility != Visibility.Visible)
            {
                nextTile.Visibility = Visibility.Visible;
                // The new tile is made visible first and then faded in over 1000 ms, overlapping
                // the fade-out.
                AnimationHelper.FadeIn(nextTile, 1000, null);
            }
        }

        private void ResetTileProperties(LiveTileGrid tile)
        {
            if (tile != null)
            {
                // Restores a tile to its resting state: hidden, at full opacity and with no render
                // transform. Whatever the last transition left on it does not carry over to its
                // next appearance.
                tile.Visibility = Visibility.Hidden;
                tile.Opacity = 1;
                tile.RenderTransform = null;
            }
        }

        private void ResetTileZIndex(LiveTileGrid prevTile, LiveTileGrid nextTile)
        {
            // Every tile is reassigned on each switch, so stale z-indexes from earlier switches
            // cannot leave an old tile above the new one.
            foreach (LiveTileGrid element in Tiles)
            {
                if (element == nextTile)
                {
                    Panel.SetZIndex(element, 2);
                }
                else if (element == prevTile)
                {
                    Panel.SetZIndex(element, 1);
                }
                else
                {
                    Panel.SetZIndex(element, 0);
                }
            }
        }

        private T GetRandomValueOf<T>(int max, int[] limits, T[] values)
        {
            // A new Random is created on every call.
            Random random = new Random();
            // Draws a number from 0 to max - 1.
            int next = random.Next(0, Math.Abs(max));

            // Limits are upper bounds checked in ascending order and are inclusive. With limits
            // {5000, 10000}, a draw of 5000 returns values[0] and 5001 returns values[1]. values
            // must have at least as many entries as limits.
            for (int i = 0; i < limits.Length; i++)
            {
                if (next <= limits[i])
                {
                    return values[i];
                }
            }

            // Reached only when the draw exceeds every limit; it falls back to the first value.
            return values[0];
        }

        #endregion Methods

        /// <summary>
        /// MoveOut slides both tiles; Overlay slides only the incoming one over the outgoing one.
        /// </summary>
        enum MoveTypeAnimations
        { 
            MoveOut, 
            Overlay
        }

        /// <summary>
        /// Side of the control the outgoing tile leaves towards; the incoming tile enters from the
        /// opposite side.
        /// </summary>
        enum MoveDirectionAnimations
        { 
            Left, 
            Right, 
            Top, 
            Bottom
        }
    }
}
