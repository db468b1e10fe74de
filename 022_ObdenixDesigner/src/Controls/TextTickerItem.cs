namespace Obdenix.Designer.Controls
{
    using Obdenix.Designer.DataModels;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Represents a designer control for a text ticker item.
    /// </summary>
    internal class TextTickerItem : FontBasedDesignerControl<System.Windows.Controls.TextBlock, DataModels.TextTickerInfo>
    {
        /// <summary>
        /// Initializes static members of the <see cref="TextTickerItem" /> class.
        /// </summary>
        static TextTickerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextTickerItem), new FrameworkPropertyMetadata(typeof(TextTickerItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextTickerItem" /> class.
        /// </summary>
        public TextTickerItem()
            : this(new DataModels.TextTickerInfo())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextTickerItem" /> class.
        /// </summary>
        /// <param name="model">The representing control information.</param>
        public TextTickerItem(DataModels.TextTickerInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Updates this control with the current model.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // An empty ticker gets placeholder text written into the model itself, so it is saved
            // with it.
            if (this.Model.Text.IsNullOrEmpty())
            {
                this.Model.Text = "Add your headlines here!";
            }

            this.UpdateStyle();

            this.UpdateText();
        }

        /// <summary>
        /// Updates the data context of the visual control by the model change.
        /// </summary>
        /// <param name="propertyName">Property that was changed.</param>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            if (propertyName == nameof(this.Model.Text))
            {
                this.UpdateText();
                return;
            }

            if (propertyName == nameof(this.Model.Font) || propertyName == nameof(this.Model.Background))
            {
                this.UpdateStyle();
            }
        }

        /// <summary>
        /// Update the text of the context.
        /// </summary>
        protected void UpdateText()
        {
            var value = this.Model.Text;

            // The template index and parameters are applied before the binding is parsed, so the
            // parsed expression reflects them.
            this.BaseControl.Text = this.UpdateItemIndexAndParametersForTemplateGeneration(value);

            // Text that does not parse as a binding is stored unchanged as the expression.
            this.Model.BindingExpression = this.ParseBindingExpression(this.BaseControl.Text);

            // The display name depends on the text, so the designer is told after every change.
            this.ContainingDesigner.RaiseDisplayNameChangedEvent(this);
        }

        /// <summary>
        /// Updates the style
        /// </summary>
        protected void UpdateStyle()
        {
            this.RegisterControlWithFontChanges("Font", this.Model.Font, style =>
            {
                this.SetFontStyle(this, style);
            });

            // A null Background leaves the current brush unchanged. A value that is not a colour
            // name or hex colour makes ConvertFromString throw.
            if (this.Model.Background != null)
            {
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.Model.Background));
            }
        }

        /// <summary>
        /// Updates the font style of this control when an app-level style was updated.
        /// </summary>
        /// <param name="style">The style that was updated.</param>
        public override void UpdateFont(StyleInfo style)
        {
            if (style.Name == this.Model.Font)
            {
                // Unlike UpdateStyle, this replaces the whole Style of the control.
                this.Style = this.GetFontStyle(this.Model.Font);
            }
        }

        /// <summary>
        /// Called when the item is unloaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event parameters.</param>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.UnregisterControlWithFontChanges(this.Model.Font);
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Creates a new instance of the representing control information 'model'.
        /// </summary>
        /// <returns>The new instance of the freated model control information.</returns>
        public static DataModels.ControlInfo CreateModel()
        {
            return new DataModels.TextTickerInfo();
        }

        #region Helpers

        /// <summary>
        /// Parses the specified binding path.
        /// </summary>
        /// <param name="bindingPath">The binding path.</param>
        /// <returns>Normalized string representation of the binding path.</returns>
        protected string ParseBindingExpression(string bindingPath)
        {
            if (DesignerBinding.TryParse(bindingPath, out var binding))
            {
                // Controls inside a template need the template form of the binding string.
                if (this.TemplateData == null)
                {
                    return binding.ToXamlBindingString();
                }

                return binding.ToXamlBindingStringForTemplate();
            }

            return bindingPath;
        }
        #endregion
    }
}
