using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A combo box drawn as a link whose text follows the picked option, with loading and error
    /// states shown in the open drop-down.
    /// </summary>
    public class FlatLinkComboBox : ComboBox
    {
        #region Dependency Properties

        public static readonly DependencyProperty LinkTextProperty =
            DependencyProperty.Register(nameof(LinkText), typeof(string), typeof(FlatLinkComboBox),
                new FrameworkPropertyMetadata("LINK", OnLinkTextPropertyChanged));

        public string LinkText
        {
            get => (string)GetValue(LinkTextProperty);
            set => SetValue(LinkTextProperty, value);
        }

        private static void OnLinkTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FlatLinkComboBox)d).OnLinkTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnLinkTextChanged(string oldValue, string newValue)
        {
            UpdateLinkText(newValue);
        }

        #endregion

        #region Routed Events

        public static readonly RoutedEvent LinkTextChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(LinkTextChanged), RoutingStrategy.Bubble, typeof(LinkTextChangedEventHandler),
                typeof(FlatLinkComboBox));

        public event LinkTextChangedEventHandler LinkTextChanged
        {
            add => AddHandler(LinkTextChangedEvent, value);
            remove => RemoveHandler(LinkTextChangedEvent, value);
        }

        protected void RaiseLinkTextChanged(string oldLinkText, string newLinkText)
        {
            OnLinkTextChanged(new LinkTextChangedRoutedEventArgs(LinkTextChangedEvent, this, oldLinkText, newLinkText));
        }

        protected virtual void OnLinkTextChanged(LinkTextChangedRoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        // LinkTextClicked

        public static readonly RoutedEvent LinkTextClickedEvent =
            EventManager.RegisterRoutedEvent(nameof(LinkTextClicked), RoutingStrategy.Bubble, typeof(LinkTextClickedEventHandler),
                typeof(FlatLinkComboBox));

        public event LinkTextClickedEventHandler LinkTextClicked
        {
            add => AddHandler(LinkTextClickedEvent, value);
            remove => RemoveHandler(LinkTextClickedEvent, value);
        }

        protected void RaiseLinkTextClicked()
        {
            OnLinkTextClicked(new LinkTextClickedRoutedEventArgs(LinkTextClickedEvent, this));
        }

        protected virtual void OnLinkTextClicked(LinkTextClickedRoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        #endregion

        #region Template Parts

        protected bool TemplateApplied { get; set; }
        protected Popup Popup { get; set; }
        protected TextBlock LoadingText { get; set; }
        protected TextBlock ErrorText { get; set; }
        protected ItemsPresenter ItemsPresenter { get; set; }
        protected ToggleButton LinkToggleButton { get; set; }
        /// <summary>
        /// The previous LinkText, kept so LinkTextChanged can report both the old and the new text;
        /// it is null until the first change.
        /// </summary>
        private string _oldLinkText;

        #endregion

        #region Constructors

        public FlatLinkComboBox()
        {
            DefaultStyleKey = typeof(FlatLinkComboBox);

            SelectionChanged += OnSelectionChanged;
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Popup = GetTemplateChild(nameof(Popup)) as Popup;
            LoadingText = GetTemplateChild(nameof(LoadingText)) as TextBlock;
            ErrorText = GetTemplateChild(nameof(ErrorText)) as TextBlock;
            ItemsPresenter = GetTemplateChild(nameof(ItemsPresenter)) as ItemsPresenter;
            // This part is looked up as "ToggleButton", not by the property name. Popup,
            // LoadingText, ErrorText, ItemsPresenter and ToggleButton are all required.
            LinkToggleButton = GetTemplateChild("ToggleButton") as ToggleButton;

            Popup.CustomPopupPlacementCallback = PlacePopup;

            LinkToggleButton.Click += OnLinkToggleButtonClick;

            LoadingText.Text = "Loading options...";

            TemplateApplied = true;
        }

        private void OnLinkToggleButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseLinkTextClicked();
        }

        /// <summary>
        /// Queued on the dispatcher so it may be called from any thread; if the template is not
        /// applied yet the call does nothing.
        /// </summary>
        public void SetItemsLoadingState()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (TemplateApplied)
                {
                    IsDropDownOpen = true;

                    LoadingText.Visibility = Visibility.Visible;
                    ErrorText.Visibility = Visibility.Collapsed;
                    ItemsPresenter.Visibility = Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// Each string is both key and display value; a duplicate string makes ToDictionary throw.
        /// </summary>
        public void SetItems(params string[] items)
        {
            SetItems(items.ToDictionary(item => item, item => item));
        }

        /// <summary>
        /// A null dictionary is ignored. ItemsSource is set even before the template is applied;
        /// only the state panels wait for it.
        /// </summary>
        public void SetItems(IDictionary<string, string> items)
        {
            if (items != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ItemsSource = items;

                    if (TemplateApplied)
                    {
                        LoadingText.Visibility = Visibility.Collapsed;
                        ErrorText.Visibility = Visibility.Collapsed;
                        ItemsPresenter.Visibility = Visibility.Visible;
                    }
                }));
            }
        }

        /// <summary>
        /// A null, empty or blank message falls back to the default text.
        /// </summary>
        public void SetItemsError(string message = null)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (TemplateApplied)
                {
                    ErrorText.Text = StringExtensions.IsNotNullOrWhiteSpace(message) ? message : "An error occurred while loading the options.";

                    IsDropDownOpen = true;

                    LoadingText.Visibility = Visibility.Collapsed;
                    ErrorText.Visibility = Visibility.Visible;
                    ItemsPresenter.Visibility = Visibility.Collapsed;
                }
            }));
        }

        #endregion

        #region Logic

        protected virtual void UpdateLinkText(string linkText)
        {
            RaiseLinkTextChanged(_oldLinkText, linkText);

            _oldLinkText = linkText;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Centres the popup under the link. For example, a 200 wide popup under a 120 wide link
        /// gives an x of -40; an 80 wide popup gives 20.
        /// </summary>
        protected virtual CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            if (popupSize.Width > targetSize.Width)
            {
                double offsetX = (popupSize.Width - targetSize.Width) / 2;
                var placement = new Point(-offsetX + offset.X, targetSize.Height + offset.Y);

                return [new CustomPopupPlacement(placement, PopupPrimaryAxis.Vertical)];
            }
            else
            {
                double offsetX = (targetSize.Width - popupSize.Width) / 2;
                var placement = new Point(offsetX + offset.X, targetSize.Height + offset.Y);

                return [new CustomPopupPlacement(placement, PopupPrimaryAxis.Vertical)];
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (DropDownKeyboardHelper.ShouldIgnoreKey(this, e))
            {
                return;
            }

            base.OnKeyDown(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (DropDownKeyboardHelper.ShouldIgnoreTextInput(this))
            {
                return;
            }

            base.OnTextInput(e);
        }

        /// <summary>
        /// Only dictionary entries set LinkText; a null value leaves the current text unchanged.
        /// </summary>
        protected virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedItem is KeyValuePair<string, string> item)
            {
                var linkText = item.Value;

                if (linkText != null)
                {
                    LinkText = linkText;
                }
            }
        }

        #endregion
    }
}
