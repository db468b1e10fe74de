namespace Obdenix.Runtime.Controls
{
    using System.Windows;




    /// <summary>
    /// Represents the grid control of the <see cref="ObdenixLiveTileBox"/> control.
    /// </summary>
    public class ObdenixLiveTileGrid : ObdenixGrid
    {
        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ObdenixLiveTileGrid),
                new PropertyMetadata("Tile"));


        /// <summary>
        /// Identifies the <see cref="TransitionEffect"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TransitionEffectProperty =
            DependencyProperty.Register("TransitionEffect", typeof(ObdenixLiveTileGridTransitionEffects), typeof(ObdenixLiveTileGrid),
                new PropertyMetadata(ObdenixLiveTileGridTransitionEffects.Auto));


        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            // The title defaults to "Tile", so untitled tiles share that name, and
            // ShowTile(string) will pick the first of them.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }


        /// <summary>
        /// Gets or sets the transition effect.
        /// </summary>
        public ObdenixLiveTileGridTransitionEffects TransitionEffect
        {
            // This is the effect used when this tile is animated into view, and it defaults to
            // Auto.
            get { return (ObdenixLiveTileGridTransitionEffects)GetValue(TransitionEffectProperty); }
            set { SetValue(TransitionEffectProperty, value); }
        }
    }
}
