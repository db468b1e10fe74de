/*
 * Hosts a LiveTileBox as a designer element for a LiveTileBoxInfo model, keeping the preview's
 * background, tiles and duration in step with the model through UpdateVisual and
 * UpdateVisualOnModelChanged. Hovering over an item that has more than one tile and enough room
 * shows an overlay with play and pause buttons. Play starts the box's timer and hands it
 * AnimateTimerLayer as the callback it runs on each tile change, so a bar shrinks across the item
 * during each interval. Pausing, changing the duration or opening the edit dialog all go through
 * StopAnimation, which stops the box and restores the buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Windows.Threading;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// BaseControl is the hosted LiveTileBox and Model is the LiveTileBoxInfo being designed.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Live Tile Box")]
    internal class LiveTileBoxItem : DesignerControl<LiveTileBox, LiveTileBoxInfo>
    {
        #region Properties

        protected Grid LayoutRoot { get; set; }

        protected Grid MessagePanel { get; set; }

        protected Grid ModalLayer { get; set; }

        protected Rectangle TimerLayer { get; set; }

        protected Grid InteractionLayer { get; set; }

        protected Button PlayButton { get; set; }

        protected Button PauseButton { get; set; }

        /// <summary>
        /// The width animation for the timer bar; it is kept so each tile change can stop the
        /// previous run before starting a new one.
        /// </summary>
        private Storyboard _timerLayerStoryboard;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="LiveTileBoxItem"/> class.
        /// </summary>
        static LiveTileBoxItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LiveTileBoxItem),
                new FrameworkPropertyMetadata(typeof(LiveTileBoxItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveTileBoxItem"/>.
        /// </summary>
        public LiveTileBoxItem()
            : this(new LiveTileBoxInfo())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveTileBoxItem"/> class.
        /// </summary>
        /// <param name="model">The info model for the live tile box control</param>
        public LiveTileBoxItem(LiveTileBoxInfo model) : base(model)
        {
            // Loaded rebuilds the preview tiles, and the mouse handlers show or hide the play
            // overlay.
            Loaded += OnLoaded;

            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies the control's template and initializes its sub-elements.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;
            MessagePanel = GetTemplateChild("MessagePanel") as Grid;
            ModalLayer = GetTemplateChild("ModalLayer") as Grid;
            TimerLayer = GetTemplateChild("TimerLayer") as Rectangle;
            InteractionLayer = GetTemplateChild("InteractionLayer") as Grid;
            PlayButton = GetTemplateChild("PlayButton") as Button;
            PauseButton = GetTemplateChild("PauseButton") as Button;

            // The buttons are used without a null check, so the template must contain PlayButton
            // and PauseButton.
            PlayButton.Click += OnPlayButtonClick;
            PauseButton.Click += OnPauseButtonClick;
        }

        /// <summary>
        /// Updates the element.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // The message panel and tile preview both depend on Model.Tiles, so they are refreshed
            // together, after the background.
            UpdateBackground();
            UpdateMessagePanel();
            UpdatePreviewTiles();
        }

        /// <summary>
        /// Updates the element when the model became changed.
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            // Only the properties that affect this element are handled; other names change nothing
            // here.
            if (propertyName == nameof(Model.Background))
            {
                UpdateBackground();
            }
            else if (propertyName == nameof(Model.Tiles))
            {
                UpdateMessagePanel();
                UpdatePreviewTiles();
            }
            else if (propertyName == nameof(Model.Duration))
            {
                UpdateDuration();
            }
        }

        /// <summary>
        /// Updates the background of the element.
        /// </summary>
        protected virtual void UpdateBackground()
        {
            // An empty colour is replaced in the model by AliceBlue; this call itself does not
            // paint LayoutRoot.
            if (Model.Background.IsNullOrEmpty())
            {
                Model.Background = "AliceBlue";
            }
            else
            {
                // A colour name that ColorConverter cannot parse throws here.
                LayoutRoot.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background));
            }
        }

        /// <summary>
        /// Updates the message panel on the element.
        /// </summary>
        protected virtual void UpdateMessagePanel()
        {
            // With no tiles the preview box is hidden and the message panel is shown in its place.
            if (Model.Tiles.Count == 0)
            {
                BaseControl.Visibility = Visibility.Hidden;
                MessagePanel.Visibility = Visibility.Visible;
            }
            else
            {
                BaseControl.Visibility = Visibility.Visible;
                MessagePanel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Updates the duration.
        /// </summary>
        protected virtual void UpdateDuration()
        {
            // Same rule as in LiveTileBox: 1 to 999 ms becomes 1000 in the model, and 0 and
            // negative values are kept.
            if (Model.Duration > 0 && Model.Duration < 1000)
            {
                Model.Duration = 1000;
            }
            else
            {
                // Playback is stopped before the new duration is applied, so a running timer never
                // keeps the old interval.
                StopAnimation();

                BaseControl.Duration = Model.Duration;

                // A duration of 0 hides Play, since LiveTileBox.Start creates no timer for it.
                PlayButton.Visibility = Model.Duration == 0 ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Updates the preview tiles of the live tile box on the element.
        /// </summary>
        protected virtual void UpdatePreviewTiles()
        {
            BaseControl.UpdateTiles(Model.Tiles);
        }

        /// <inheritdoc />
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Playback stops before the dialog opens; after a confirmed edit the element is
            // rebuilt from the model.
            StopAnimation();

            EditLiveTileBoxDialog editLiveTileBoxDialog = new EditLiveTileBoxDialog(Model) { Owner = MainWindow.Current };

            if (editLiveTileBoxDialog.ShowDialog() == true)
            {
                UpdateVisualFromModel();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The tiles are rebuilt from the model every time the element is loaded into the
            // visual tree.
            BaseControl.UpdateTiles(Model.Tiles);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The overlay appears only when there is something to cycle (at least two tiles) and
            // the item is wider than 200 and taller than 60.
            if (Model.Tiles.Count > 1 && ActualWidth > 200 && ActualHeight > 60)
            {
                ModalLayer.Visibility = Visibility.Visible;
                InteractionLayer.Visibility = Visibility.Visible;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving hides the overlay but does not stop playback.
            ModalLayer.Visibility = Visibility.Hidden;
            InteractionLayer.Visibility = Visibility.Hidden;
        }

        private void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            TimerLayer.Visibility = Visibility.Visible;
            PlayButton.Visibility = Visibility.Hidden;
            PauseButton.Visibility = Visibility.Visible;

            // Start runs AnimateTimerLayer at once through its initial reset, and again on every
            // timer tick, so the bar restarts with each tile.
            BaseControl.Start(Model.Duration, AnimateTimerLayer);
        }

        private void OnPauseButtonClick(object sender, RoutedEventArgs e)
        {
            StopAnimation();
        }

        #endregion

        /// <summary>
        /// Called when user places a new control to the background by drag and drop.
        /// </summary>
        /// <returns>
        /// A model object to bind to the new control
        /// </returns>
        public static ControlInfo CreateModel()
        {
            return new LiveTileBoxInfo();
        }

        private void AnimateTimerLayer()
        {
            // Stops the previous run so that only one width animation drives the timer bar at a
            // time.
            if (_timerLayerStoryboard != null)
            {
                _timerLayerStoryboard.Stop();
                _timerLayerStoryboard = null;
            }

            // The bar goes from the item's full width to 0 over Model.Duration ms; for example,
            // with 3000 it empties in 3 seconds, one tile interval.
            DoubleAnimation widthAnimation = new DoubleAnimation()
            {
                From = ActualWidth,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(Model.Duration))
            };

            Storyboard.SetTarget(widthAnimation, TimerLayer);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(nameof(Width)));

            _timerLayerStoryboard = new Storyboard();
            _timerLayerStoryboard.Children.Add(widthAnimation);
            _timerLayerStoryboard.Begin();
        }

        private void StopAnimation()
        {
            // The box goes back to its first tile and drops its callback; the bar is then hidden
            // rather than its storyboard stopped.
            BaseControl.Stop();

            TimerLayer.Visibility = Visibility.Hidden;
            PlayButton.Visibility = Visibility.Visible;
            PauseButton.Visibility = Visibility.Hidden;
        }

        public override void DefaultAction()
        {
            LiveTileBoxInfo tileBox = Model;

            if (tileBox != null)
            {
                // The package is placed in an ObjectContext scope that stays open while the dialog
                // runs, because Dispatcher.Invoke blocks until the delegate returns.
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set(ObdenixProject.Package);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            EditLiveTileBoxDialog editLiveTileBoxDialog = new EditLiveTileBoxDialog(tileBox) { Owner = MainWindow.Current };

                            if (editLiveTileBoxDialog.ShowDialog() == true)
                            {
                                UpdateVisualFromModel();
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any exception from building or showing the dialog is reported in a
                            // message box instead of propagating out of DefaultAction.
                            MessageBoxHelper.ShowError(MainWindow.Current, exception);
                        }
                    });
                }
            }
        }
    }
}
