using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls.MissingOnWPF
{
    /// <summary>
    /// Represents a content dialog.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class ContentDialog : Grid
    {
        #region - DependencyProperties -

        /// <summary>
        /// Identifies the Title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                nameof(Title),
                typeof(string),
                typeof(ContentDialog),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the Content dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                nameof(Content),
                typeof(object),
                typeof(ContentDialog),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the PrimaryButtonText dependency property.
        /// </summary>
        public static readonly DependencyProperty PrimaryButtonTextProperty =
            DependencyProperty.Register(
                nameof(PrimaryButtonText),
                typeof(string),
                typeof(ContentDialog),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the SecondaryButtonText dependency property.
        /// </summary>
        public static readonly DependencyProperty SecondaryButtonTextProperty =
            DependencyProperty.Register(
                nameof(SecondaryButtonText),
                typeof(string),
                typeof(ContentDialog),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the IsPrimaryButtonEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPrimaryButtonEnabledProperty =
            DependencyProperty.Register(
                nameof(IsPrimaryButtonEnabled),
                typeof(bool),
                typeof(ContentDialog),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the IsSecondaryButtonEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSecondaryButtonEnabledProperty =
            DependencyProperty.Register(
                nameof(IsSecondaryButtonEnabled),
                typeof(bool),
                typeof(ContentDialog),
                new PropertyMetadata(false));

        #endregion

        #region - Properties -

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            // Reads and writes go through the dependency property, so styles and bindings see the
            // same value.
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        public object Content
        {
            // Content is typed as object, so any element or plain value can be assigned.
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }


        /// <summary>
        /// Gets or sets the text of the primary button.
        /// </summary>
        public string PrimaryButtonText
        {
            get => (string)GetValue(PrimaryButtonTextProperty);
            set => SetValue(PrimaryButtonTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the text of the secondary button.
        /// </summary>
        public string SecondaryButtonText
        {
            get => (string)GetValue(SecondaryButtonTextProperty);
            set => SetValue(SecondaryButtonTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the enabled state of the primary button.
        /// </summary>
        public bool IsPrimaryButtonEnabled
        {
            get => (bool)GetValue(IsPrimaryButtonEnabledProperty);
            set => SetValue(IsPrimaryButtonEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets the enabled state of the secondary button.
        /// </summary>
        public bool IsSecondaryButtonEnabled
        {
            get => (bool)GetValue(IsSecondaryButtonEnabledProperty);
            set => SetValue(IsSecondaryButtonEnabledProperty, value);
        }

        #endregion
    }
}
