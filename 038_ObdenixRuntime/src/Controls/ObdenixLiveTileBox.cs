namespace Obdenix.Runtime.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Obdenix;
    using Obdenix.Common.Logging;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    /// <summary>
    /// Represents the cyclic tile box control of Obdenix.
    /// </summary>
    public class ObdenixLiveTileBox : ShadowTemplateContentControl
    {
        /// <summary>
        /// Identifies the <see cref="Duration"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(int), typeof(ObdenixLiveTileBox),
                new PropertyMetadata(3000, OnDurationPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ID"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IDProperty =
            DependencyProperty.Register("ID", typeof(string), typeof(ObdenixLiveTileBox), new PropertyMetadata(string.Empty));


        /// <summary>
        /// Identifies the TileChanged routed event.
        /// </summary>
        public static readonly RoutedEvent TileChangedEvent =
            EventManager.RegisterRoutedEvent("TileChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixLiveTileBox));


        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixLiveTileBox"/> class.
        /// </summary>
        public ObdenixLiveTileBox() : base()
        {
            // The tile list is created here so that it can be filled in InitializeTemplate. It is
            // cleared and refilled each time the template is applied.
            this.DefaultStyleKey = typeof(ObdenixLiveTileBox);
            this.Tiles = new List<ObdenixLiveTileGrid>();
            this.Loaded += this.OnBoxLoaded;
            this.Unloaded += this.OnBoxUnloaded;
        }


        /// <summary>
        /// Gets the current tile index.
        /// </summary>
        public int CurrentTile { get; protected set; }


        /// <summary>
        /// Gets or sets the control's ID, as the Designer writes it for every control.
        /// </summary>
        public string ID
        {
            get { return (string)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }


        /// <summary>
        /// Gets or sets the tile transition duration in milliseconds.
        /// </summary>
        public int Duration
        {
            get { return (int)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }


        /// <summary>
        /// This handler is registered in the property metadata, so it runs on every change to
        /// Duration.
        /// </summary>
        private static void OnDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixLiveTileBox)d).OnDurationChanged((int)e.OldValue, (int)e.NewValue);
        }


        /// <summary>
        /// Occurs when the value of the <see cref="Duration"/> property changes.
        /// </summary>
        /// <param name="oldValue">The old value of the <see cref="Duration"/> property.</param>
        /// <param name="newValue">The new value of the <see cref="Duration"/> property.</param>
        protected virtual void OnDurationChanged(int oldValue, int newValue)
        {
            // Duration changes made before the template is applied take effect later, through
            // UpdateVisual.
            if (this.TemplateApplied)
            {
                this.UpdateDuration(newValue);
            }
        }


        /// <summary>
        /// Occurs when a new tile is visible.
        /// </summary>
        public event RoutedEventHandler Checked
        {
            // The event named Checked is backed by the TileChanged routed event, so handlers
            // attached through Checked run when tiles change.
            add { base.AddHandler(ObdenixLiveTileBox.TileChangedEvent, value); }
            remove { base.RemoveHandler(ObdenixLiveTileBox.TileChangedEvent, value); }
        }


        /// <summary>
        /// Raises the <see cref="TileChangedEvent"/> routed event.
        /// </summary>
        protected void RaiseTileChanged()
        {
            // The event bubbles up from this box, so ancestor elements can also handle tile
            // changes.
            base.RaiseEvent(new RoutedEventArgs(ObdenixLiveTileBox.TileChangedEvent, this));
        }



        /// <summary>
        /// Gets or sets the layout root part.
        /// </summary>
        protected Grid LayoutRoot { get; set; }


        /// <summary>
        /// Gets or sets the tile timer.
        /// </summary>
        protected DispatcherTimer TileTimer { get; set; }


        /// <summary>
        /// Gets or sets the list of tiles.
        /// </summary>
        protected List<ObdenixLiveTileGrid> Tiles { get; set; }


        /// <summary>
        /// Gets or sets the current tile index.
        /// </summary>
        protected int CurrentTileIndex { get; set; } = -1;


        /// <summary>
        /// Initializes the template.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // Release the timer and tiles of a previously applied template.
            if (this.TileTimer != null)
            {
                this.TileTimer.Stop();
                this.TileTimer.Tick -= this.OnTileTimerTick;
                this.TileTimer = null;
            }
            this.Tiles.Clear();

            // Initialize layout root grid.
            this.LayoutRoot = this.Content as Grid;

            if (this.LayoutRoot == null)
            {
                // The box hides itself when its content is not a Grid, because there is nothing to
                // cycle through.
                this.Visibility = Visibility.Collapsed;
                return;
            }

            // Find all ObdenixLiveTileGrid children.
            foreach (UIElement child in this.LayoutRoot.Children)
            {
                // Every child, tile or not, starts collapsed, so only the tile that UpdateTile
                // selects is ever shown.
                child.Visibility = Visibility.Collapsed;

                ObdenixLiveTileGrid tileGrid = child as ObdenixLiveTileGrid;
                if (tileGrid != null)
                {
                    this.Tiles.Add(tileGrid);
                }
            }

            // No tiles available.
            if (this.Tiles.Count == 0)
            {
                // A box that contains no tile grids is hidden entirely.
                this.Visibility = Visibility.Collapsed;
                return;
            }

            // Active cycling visualization when two or more tiles are available.
            if (this.Tiles.Count > 1)
            {
                // With a single tile no timer is created, so that tile stays visible permanently.
                this.TileTimer = new DispatcherTimer();
                this.TileTimer.Tick += this.OnTileTimerTick;
            }
        }



        /// <summary>
        /// Updates the grid visual.
        /// </summary>
        protected override void UpdateVisual()
        {
            // UpdateDuration resets the index to -1 before UpdateTile runs, so each visual refresh
            // starts again from the first tile.
            base.UpdateVisual();

            // Start or stop the tile timer
            this.UpdateDuration(this.Duration);

            // Update the state of the tile grids.
            this.UpdateTile();
        }


        /// <summary>
        /// Updates the tile timer according a given value.
        /// </summary>
        /// <param name="duration">The new duration of the tile timer transition.</param>
        protected virtual void UpdateDuration(int duration)
        {
            // Stop tile timer if running.
            if (this.TileTimer != null)
            {
                this.TileTimer.Stop();
                // Resetting the index makes the next UpdateTile show the first tile directly,
                // without an animation.
                this.CurrentTileIndex = -1;

                // Start timer only if two or more tiles are available.
                if (this.Tiles.Count > 1)
                {
                    // Check for valid duration.
                    if (duration > 0)
                    {
                        // A duration of 0 or less leaves the timer stopped, which freezes the
                        // cycling on the current tile.
                        this.TileTimer.Interval = TimeSpan.FromMilliseconds(duration);
                        this.TileTimer.Start();
                    }
                }
            }
        }


        /// <summary>
        /// Updates the tile grid according a given value.
        /// </summary>
        protected virtual async void UpdateTile()
        {
            // This method is async void, so a timer tick does not wait for the transition to
            // finish, and exceptions from the animation are not caught by the callers' try blocks.
            if (this.Tiles.Count == 0)
            {
                return;
            }
            else if (this.Tiles.Count == 1)
            {
                this.ShowNextTile(null, this.Tiles[0]);
                return;
            }
            else
            {
                if (this.CurrentTileIndex < 0)
                {
                    // On the first pass, tile 0 is shown without an animation and index 1 is
                    // queued for the next tick.
                    this.CurrentTileIndex = 1;
                    this.ShowNextTile(null, this.Tiles[0]);
                    return;
                }
            }

            if (this.CurrentTileIndex >= this.Tiles.Count)
            {
                // Past the last tile, the sequence wraps back to the first tile.
                this.CurrentTileIndex = 0;
            }


            this.CurrentTile = this.CurrentTileIndex;


            // The previous tile is taken to be the one just before the target index, wrapping
            // around. After ShowTile jumps to an index, this may not be the tile that is actually
            // on screen.
            ObdenixLiveTileGrid prevTile = null;
            ObdenixLiveTileGrid nextTile = this.Tiles[this.CurrentTileIndex];

            if (this.CurrentTileIndex > 0)
            {
                prevTile = this.Tiles[this.CurrentTileIndex - 1];
            }
            else
            {
                prevTile = this.Tiles[this.Tiles.Count - 1];
            }


            if (nextTile != null)
            {
                // The transition effect used is the one belonging to the incoming tile.
                await prevTile.AnimateToNextAsync(nextTile, nextTile.TransitionEffect.ToFrameworkElementTransitions(), this.Tiles);
            }


            // The index is advanced only after the transition completes, so a tick that arrives
            // during an animation reads the same index.
            this.CurrentTileIndex++;
        }


        /// <summary>
        /// Gets the specific tile grid by a given index
        /// </summary>
        /// <returns>A <see cref="ObdenixLiveTileGrid"/>.</returns>
        public virtual ObdenixLiveTileGrid GetTile(int index)
        {
            // An out-of-range index returns null instead of throwing.
            if (this.Tiles.Count > 0 && index >= 0 && index < this.Tiles.Count)
            {
                return this.Tiles[index];
            }
            return null;
        }


        /// <summary>
        /// Gets the specific tile grids.
        /// </summary>
        /// <returns>A <see cref="IEnumerable{ObdenixLiveTileGrid}"/>.</returns>
        public virtual IEnumerable<ObdenixLiveTileGrid> GetTiles()
        {
            return this.Tiles;
        }


        /// <summary>
        /// Shows a specific tile.
        /// </summary>
        public virtual void ShowTile(int index)
        {
            try
            {
                // An invalid index is logged through the catch block below rather than passed on
                // to the caller.
                if (index < 0 || index >= this.Tiles.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "Tile index value is not valid.");
                }


                // This compares against CurrentTile, which is only updated by the animated path in
                // UpdateTile.
                if (this.CurrentTile == index)
                {
                    return;
                }


                // Pre-set the index of the tile to show.
                this.CurrentTileIndex = index;


                // Refresh tile visibility.
                this.UpdateTile();
            }
            catch (Exception e)
            {
                Obdenix.Common.Logging.Log.Error(e);
            }
        }


        /// <summary>
        /// Shows a specific tile.
        /// </summary>
        public virtual void ShowTile(string title)
        {
            try
            {
                // Titles are compared without regard to case, and the first match wins when titles
                // repeat. A tile with a null title throws here, and that exception is logged.
                var tile = this.Tiles.FirstOrDefault(t => t.Title.Equals(title, StringComparison.OrdinalIgnoreCase));
                if (tile == null)
                {
                    throw new ArgumentOutOfRangeException("index", "Tile title is not valid.");
                }

                this.ShowTile(this.Tiles.IndexOf(tile));
            }
            catch (Exception e)
            {
                Obdenix.Common.Logging.Log.Error(e);
            }
        }


        /// <summary>
        /// Raised when the tile timer interval has elapsed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnTileTimerTick(object sender, object e)
        {
            // The changed event is raised right away, while the transition started by UpdateTile
            // may still be running.
            this.UpdateTile();

            try
            {
                // A failing handler is logged so that it cannot stop the timer loop.
                this.RaiseTileChanged();
            }
            catch (Exception ex) { Log.Error(ex); }

        }


        private void OnBoxLoaded(object sender, RoutedEventArgs e)
        {
            if (this.TileTimer != null && !this.TileTimer.IsEnabled && this.Tiles.Count > 1 && this.Duration > 0)
            {
                this.TileTimer.Interval = TimeSpan.FromMilliseconds(this.Duration);
                this.TileTimer.Start();
            }
        }


        private void OnBoxUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.TileTimer != null)
            {
                this.TileTimer.Stop();
            }
        }


        private void ShowNextTile(ObdenixLiveTileGrid prevTile, ObdenixLiveTileGrid nextTile)
        {
            // A tile that is already hidden is not touched.
            if (prevTile != null && prevTile.Visibility == Visibility.Visible)
            {
                this.ResetTileProperties(prevTile);
            }

            if (nextTile != null && nextTile.Visibility != Visibility.Visible)
            {
                nextTile.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// This clears the opacity and transform that an animation may have left on the tile, so it
        /// starts clean the next time it is shown.
        /// </summary>
        private void ResetTileProperties(ObdenixLiveTileGrid tile)
        {
            if (tile != null)
            {
                tile.Visibility = Visibility.Collapsed;
                tile.Opacity = 1.0D;
                tile.RenderTransform = null;
            }
        }
    }
}
