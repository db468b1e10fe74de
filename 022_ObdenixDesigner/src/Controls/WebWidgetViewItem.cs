/*
 * Designer item hosting a CefSharp ChromiumWebBrowser that renders the model's HTML fragment. The
 * fragment is wrapped into a full page and loaded as a data URI. When the template is applied, a
 * request handler built from the model's authentication settings is installed and a raster-scale
 * tracker is attached. On unload, the tracker is detached and the browser is disposed. The page
 * reloads when the browser's initialization state changes and when the model's HTMLCode changes.
 * The default action edits that code in a dialog and writes the result back to the model.
 */
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    using CefSharp.Wpf;

    [System.Diagnostics.DebuggerDisplay("Web Widget: {HTMLCode}")]
    internal class WebWidgetViewItem : DesignerControl<ChromiumWebBrowser, WebWidgetViewInfo>
    {
        public static readonly DependencyProperty HTMLCodeProperty = DependencyProperty.Register(nameof(HTMLCode), typeof(string), typeof(WebWidgetViewItem), new PropertyMetadata(string.Empty, OnHTMLCodePropertyChanged));
        public static readonly DependencyProperty RefreshTimeProperty = DependencyProperty.Register("RefeshTime", typeof(uint), typeof(WebWidgetViewItem), new PropertyMetadata((uint)0));

        /// <summary>
        /// Created once, on the first template application, and then reattached on later
        /// applications; detached on unload.
        /// </summary>
        private Helpers.CefRasterScaleTracker _rasterScale;

        public string HTMLCode
        {
            get { return (string)GetValue(HTMLCodeProperty); }
            set { SetValue(HTMLCodeProperty, value); }
        }

        public uint RefreshTime
        {
            get { return (uint)GetValue(RefreshTimeProperty); }
            set { SetValue(RefreshTimeProperty, value); }
        }

        private static void OnHTMLCodePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WebWidgetViewItem)?.OnHTMLCodeChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnHTMLCodeChanged(string oldValue, string newValue)
        {
        }

        static WebWidgetViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WebWidgetViewItem), new FrameworkPropertyMetadata(typeof(WebWidgetViewItem)));
        }

        public WebWidgetViewItem() : this(new WebWidgetViewInfo())
        {

        }
        public WebWidgetViewItem(WebWidgetViewInfo model) : base(model)
        {


        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            Mover = GetTemplateChild(nameof(Mover)) as MoveThumb;

            var m = Model;

            // With no model, the request handler is created without authentication settings.
            if (m != null)
            {
                BaseControl.RequestHandler = new WebViewCefItemRequestHandler(m.Authentication);
            }
            else
            {
                BaseControl.RequestHandler = new WebViewCefItemRequestHandler();
            }

            // The getter lambda reads BaseControl at call time rather than capturing the browser
            // once.
            _rasterScale ??= new Helpers.CefRasterScaleTracker(this, () => BaseControl);

            _rasterScale.Attach();
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // Content is loaded from the handler below, once the browser reports a change in its
            // initialization state.
            BaseControl.IsBrowserInitializedChanged += BaseControl_IsBrowserInitializedChanged;
        }

        private void BaseControl_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on any change of the initialization flag; SetHtml itself returns early once the
            // browser is disposed.
            SetHtml();
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);

            _rasterScale?.Detach();

            if (BaseControl != null)
            {
                // The handler is removed before disposal so a later state change on this browser
                // cannot call SetHtml.
                BaseControl.IsBrowserInitializedChanged -= BaseControl_IsBrowserInitializedChanged;
                BaseControl.Dispose();
            }
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            // HTMLCode changes only reload the page; every other property name goes to the base
            // handler.
            switch (propertyName)
            {
                case nameof(HTMLCode):
                    SetHtml();
                    break;
                default:
                    base.UpdateVisualOnModelChanged(propertyName);
                    break;
            }

        }


        private void SetHtml()
        {
            try
            {
                // After OnUnloaded has disposed the browser, loading is skipped.
                if (BaseControl.IsDisposed) return;

                string html = null;

                // The page wraps the fragment in a UTF-8 HTML skeleton: "<p>Hi</p>" becomes
                // "<!DOCTYPE html>…<body>\r\n\r\n<p>Hi</p>\r\n\r\n</body></html>".
                html = "<!DOCTYPE html><html lang = \"en\">";
                html += "<head><meta charset = \"utf-8\"/><title></title></head><body>\r\n\r\n";
                html += Model.HTMLCode;

                html += "\r\n\r\n</body></html>";


                // Hands the full page text to ChromiumHelper.SetAddressWithDataUriString together
                // with the browser.
                ChromiumHelper.SetAddressWithDataUriString(BaseControl, html);
            }
            catch
            {

            }
        }

        public static ControlInfo CreateModel()
        {
            try
            {
                // If TryUseChromium throws, the error is shown and null is returned instead of a
                // model.
                ChromiumHelper.TryUseChromium();

                return new WebWidgetViewInfo();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
                return null;
            }
        }

        public override void DefaultAction()
        {
            // Dispatcher.Invoke runs the dialog synchronously on the UI thread, so this works when
            // called from another thread too.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    var dlg = new EditHTMLCodeDialog(Model.HTMLCode) { Owner = MainWindow.Current };

                    // ShowDialog returns a nullable bool; only an explicit true writes the edited
                    // code back to the model.
                    if (dlg.ShowDialog() == true)
                    {
                        Model.HTMLCode = dlg.HTMLCode;
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, ex);
                }
            });
        }
    }
}
