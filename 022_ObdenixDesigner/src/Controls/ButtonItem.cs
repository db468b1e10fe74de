/*
 * Binds a PBButton control on the designer surface to a ButtonInfo model and copies the model's
 * settings onto that control. UpdateVisual applies every setting in one pass.
 * UpdateVisualOnModelChanged takes the name of one changed model property and reruns only the
 * matching Update method. The caption is bound through ContainingDesigner when the model text
 * resolves to a binding, and is set as plain text otherwise. The font style is registered in
 * UpdateStyle, applied again by UpdateFont when the named style changes, and unregistered in
 * OnUnloaded.
 */
namespace Obdenix.Designer.Controls
{
    using System.Windows.Data;
    using System.Windows.Media;

    internal class ButtonItem : ButtonBaseItem<Obdenix.Controls.PBButton, Obdenix.Designer.DataModels.ButtonInfo>
    {
        /// <summary>
        /// Caption shown by the item, registered in the static constructor with an empty-string
        /// default; UpdateTextOrBinding either binds it or assigns it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TextProperty;

        public string Text
        {
            get
            {
                return (string)GetValue(ButtonItem.TextProperty);
            }

            set
            {
                SetValue(ButtonItem.TextProperty, value);
            }
        }

        /// <summary>
        /// Always false, so this item never uses the base class's default drag action.
        /// </summary>
        public override bool UseDefaultActionOnDrag
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Runs once per type. Overriding DefaultStyleKey makes WPF look up the default style keyed
        /// by ButtonItem instead of one inherited from a base type.
        /// </summary>
        static ButtonItem()
        {
            TextProperty = System.Windows.DependencyProperty.Register("Text", typeof(string), typeof(ButtonItem), new System.Windows.PropertyMetadata(string.Empty));
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonItem), new System.Windows.FrameworkPropertyMetadata(typeof(ButtonItem)));
        }

        /// <summary>
        /// Lets the item be created without a model by supplying a fresh ButtonInfo.
        /// </summary>
        public ButtonItem()
            : this(new DataModels.ButtonInfo())
        {
        }

        public ButtonItem(Obdenix.Designer.DataModels.ButtonInfo model)
            : base(model)
        {
        }

        /// <summary>
        /// Full refresh: the base class applies its own state first, then each button setting is
        /// copied from the model in turn.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateTextOrBinding();
            UpdatePadding();
            UpdateBackground();
            UpdateShadowDepth();
            UpdateCornerRadius();
            UpdateBorder();
            UpdateIconResource();
            UpdateIconXaml();
            UpdateIconSize();
            UpdateIconPosition();
            UpdateIconPadding();
            UpdateTextAlign();
            UpdateIsEnabled();
            UpdateStyle();
        }

        /// <summary>
        /// Incremental refresh. Names not listed here do nothing in this class after the base call.
        /// BorderBrush and BorderThickness share one branch because UpdateBorder applies both at
        /// once, and a Font change goes to UpdateStyle.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            if (propertyName == "Text")
            {
                UpdateTextOrBinding();
            }
            else if (propertyName == "Font")
            {
                UpdateStyle();
            }
            else if (propertyName == "Background")
            {
                UpdateBackground();
            }
            else if (propertyName == "ShadowDepth")
            {
                UpdateShadowDepth();
            }
            else if (propertyName == "CornerRadius")
            {
                UpdateCornerRadius();
            }
            else if (propertyName == "Align")
            {
                UpdateTextAlign();
            }
            else if ((propertyName == "BorderBrush") || (propertyName == "BorderThickness"))
            {
                UpdateBorder();
            }
            else if (propertyName == "IconResource")
            {
                UpdateIconResource();
            }
            else if (propertyName == "IconXaml")
            {
                UpdateIconXaml();
            }
            else if (propertyName == "IconSize")
            {
                UpdateIconSize();
            }
            else if (propertyName == "IconPosition")
            {
                UpdateIconPosition();
            }
            else if (propertyName == "IconPadding")
            {
                UpdateIconPadding();
            }
            else if (propertyName == "IsEnabled")
            {
                UpdateIsEnabled();
            }
        }

        /// <summary>
        /// Any existing binding is cleared first so that it cannot survive a switch from bound to
        /// plain text.
        /// </summary>
        protected void UpdateTextOrBinding()
        {
            string text = Model.Text;
            if (BindingOperations.IsDataBound(this, ButtonItem.TextProperty))
            {
                BindingOperations.ClearBinding(this, ButtonItem.TextProperty);
            }

            // The display-name event is raised only for non-null text. When GetBinding returns
            // null, or the text is null, the text is assigned as a literal, so a null model text
            // sets Text to null.
            if (text != null)
            {
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                var binding = ContainingDesigner.GetBinding(text, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (binding != null)
                {
                    SetBinding(ButtonItem.TextProperty, binding);
                    return;
                }
            }
            Text = text;
        }

        protected override void UpdatePadding()
        {
            // A null model Padding leaves the control's current padding unchanged; it is not
            // reset.
            if (Model.Padding != null)
            {
                BaseControl.Padding = new System.Windows.Thickness(Model.Padding.Left, Model.Padding.Top, Model.Padding.Right, Model.Padding.Bottom);
            }
        }

        protected void UpdateBackground()
        {
            // A non-blank string goes to ColorHelper, which may return a solid or gradient brush.
            // A null, empty or whitespace value clears the background to null.
            if (!string.IsNullOrWhiteSpace(Model.Background))
            {
                BaseControl.Background = Obdenix.Designer.Helpers.ColorHelper.GetSolidColorOrGradientFromAString(Model.Background);
            }
            else
            {
                BaseControl.Background = null;
            }
        }

        protected void UpdateShadowDepth()
        {
            // Negative depths are clamped, so -3 becomes 0 and 4 stays 4.
            if (Model.ShadowDepth >= 0)
            {
                this.BaseControl.ShadowDepth = Model.ShadowDepth;
            }
            else
            {
                this.BaseControl.ShadowDepth = 0;
            }
        }

        protected void UpdateCornerRadius()
        {
            var cornerRadius = Model.CornerRadius;
            this.BaseControl.CornerRadius = Model.CornerRadius;
        }

        protected void UpdateTextAlign()
        {
            var textAlign = Model.Align;
            this.BaseControl.Align = Model.Align;
        }


        /// <summary>
        /// One value sets all four border sides, and a negative thickness becomes 0. The brush
        /// string is parsed by WPF's ColorConverter, for example "#FF0000" or "Red". A blank brush
        /// falls back to DarkGray.
        /// </summary>
        protected void UpdateBorder()
        {
            if (Model.BorderThickness >= 0)
            {
                this.BaseControl.BorderThickness = new System.Windows.Thickness(Model.BorderThickness);
            }
            else
            {
                this.BaseControl.BorderThickness = new System.Windows.Thickness(0);
            }

            if (!string.IsNullOrWhiteSpace(Model.BorderBrush))
            {
                BaseControl.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.BorderBrush));
            }
            else
            {
                BaseControl.BorderBrush = System.Windows.Media.Brushes.DarkGray;
            }
        }

        /// <summary>
        /// The method is async void, so the icon is assigned only after the awaited stream load
        /// finishes, and callers do not wait for it. A resource that can build its image directly
        /// skips the stream. Otherwise the stream is decoded by ImageHelper and then disposed.
        /// </summary>
        protected async void UpdateIconResource()
        {
            System.Windows.Media.ImageSource ico = null;

            if (Model.IconResource != null)
            {
                try
                {
                    if (Model.IconResource.CanCreateImageDirectly)
                    {
                        ico = Model.IconResource.CreateImage();
                    }
                    else
                    {
                        using (var memoryStream = await Model.IconResource.GetStream(System.Threading.CancellationToken.None, null))
                        {
                            ico = Obdenix.Designer.Helpers.ImageHelper.LoadFromStream(memoryStream);
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    // A failed load is logged rather than thrown, and the icon is left null.
                    Obdenix.Designer.Helpers.LogHelper.Error(exc);
                }
            }

            // The icon is assigned even when ico is null, so removing the resource or a failed
            // load clears the old icon.
            BaseControl.Icon = ico;
        }

        protected async void UpdateIconXaml()
        {
            if (Model.IconXaml != null)
            {
                BaseControl.IconXaml = Model.IconXaml;
            }
            else
            {
                BaseControl.IconXaml = null;
            }
        }

        protected async void UpdateIconSize()
        {
            // Negative sizes are clamped to 0.
            if (Model.IconSize >= 0)
            {
                BaseControl.IconSize = Model.IconSize;
            }
            else
            {
                BaseControl.IconSize = 0;
            }
        }

        protected async void UpdateIconPosition()
        {
            // Maps the designer enum one-to-one onto the control enum. Any unlisted value falls
            // back to TextLeft.
            switch (Model.IconPosition)
            {
                case Obdenix.Designer.DataModels.ButtonInfoIconPositions.Left:
                    BaseControl.IconPosition = Obdenix.Controls.IconPosition.Left;
                    break;
                case Obdenix.Designer.DataModels.ButtonInfoIconPositions.Top:
                    BaseControl.IconPosition = Obdenix.Controls.IconPosition.Top;
                    break;
                case Obdenix.Designer.DataModels.ButtonInfoIconPositions.Right:
                    BaseControl.IconPosition = Obdenix.Controls.IconPosition.Right;
                    break;
                case Obdenix.Designer.DataModels.ButtonInfoIconPositions.Bottom:
                    BaseControl.IconPosition = Obdenix.Controls.IconPosition.Bottom;
                    break;
                case Obdenix.Designer.DataModels.ButtonInfoIconPositions.TextLeft:
                    BaseControl.IconPosition = Obdenix.Controls.IconPosition.TextLeft;
                    break;
                case Obdenix.Designer.DataModels.ButtonInfoIconPositions.TextRight:
                    BaseControl.IconPosition = Obdenix.Controls.IconPosition.TextRight;
                    break;
                default:
                    BaseControl.IconPosition = Obdenix.Controls.IconPosition.TextLeft;
                    break;
            }
        }

        protected async void UpdateIconPadding()
        {
            var iconPadding = Model.IconPadding;
            // Copies the model's four icon padding sides into a WPF Thickness.
            BaseControl.IconPadding = new System.Windows.Thickness(Model.IconPadding.Left, Model.IconPadding.Top, Model.IconPadding.Right, Model.IconPadding.Bottom);
        }

        protected void UpdateIsEnabled()
        {
            BaseControl.IsEnabled = Model.IsEnabled;
        }

        protected void UpdateStyle()
        {
            // Registration is keyed by the Font property name and the current style name. The
            // callback applies whatever style it is given to the wrapped control.
            RegisterControlWithFontChanges(nameof(Model.Font), Model.Font, style => SetFontStyle(BaseControl, style));
        }

        /// <summary>
        /// Acts only when the changed style's name equals the model's Font. It reloads the style
        /// with GetFontStyle instead of using the passed instance.
        /// </summary>
        public override void UpdateFont(Obdenix.Designer.DataModels.StyleInfo style)
        {
            if (style.Name == this.Model?.Font)
            {
                SetFontStyle(this.BaseControl, GetFontStyle(this.Model.Font));
            }
        }

        protected override void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The font registration is keyed by Model.Font, so it is removed before the base
            // unload runs; this is skipped when there is no model.
            if (Model != null)
            {
                UnregisterControlWithFontChanges(Model.Font);
            }
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Factory that returns a new, empty ButtonInfo typed as ControlInfo.
        /// </summary>
        public static Obdenix.Designer.DataModels.ControlInfo CreateModel()
        {
            return new Obdenix.Designer.DataModels.ButtonInfo();
        }
    }
}
