/*
 * Hosts a Chromium browser that shows a web address taken from the model. Model.Source is either
 * bound through the designer or assigned directly to the Source dependency property, whose change
 * callback navigates only once the template is applied. Navigation copies WebMode and
 * Authentication into the request handler, falls back to DefaultUri for text that is not an
 * absolute URI, and either changes the address or reloads the current page. Load errors other than
 * aborted loads are logged; unloading detaches the raster-scale tracker, unhooks the error handler
 * and disposes the browser.
 */
using CefSharp;
using CefSharp.Wpf;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    [DebuggerDisplay("Web Page: {Source}")]
    internal class WebViewCefItem : DesignerControl<ChromiumWebBrowser, WebViewInfo>
    {
        /// <summary>
        /// Fallback for an empty model source and for text that does not parse as an absolute URI.
        /// </summary>
        public const string DefaultUri = "http://www.dashboards.example";

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
            typeof(string), typeof(WebViewCefItem), new PropertyMetadata(string.Empty, OnSourcePropertyChanged));

        private CefRasterScaleTracker _rasterScale;

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WebViewCefItem)d).OnSourceChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Changes that arrive before the template is applied do not navigate.
        /// </summary>
        protected virtual void OnSourceChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateSource(newValue);
            }
        }

        static WebViewCefItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WebViewCefItem),
                new FrameworkPropertyMetadata(typeof(WebViewCefItem)));
        }

        public WebViewCefItem()
            : this(new WebViewInfo())
        {
        }

        public WebViewCefItem(WebViewInfo model)
            : base(model)
        {
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            Mover = GetTemplateChild("Mover") as MoveThumb;

            BaseControl.LoadError += OnCefLoadError;

            var webViewInfo = Model;
            // The handler gets the model's authentication; without a model it uses a default
            // handler.
            if (webViewInfo != null)
            {
                BaseControl.RequestHandler = new WebViewCefItemRequestHandler(webViewInfo.Authentication);
            }
            else
            {
                BaseControl.RequestHandler = new WebViewCefItemRequestHandler();
            }

            // Reused across repeated template applications; detached in OnUnloaded.
            _rasterScale ??= new CefRasterScaleTracker(this, () => BaseControl);
            _rasterScale.Attach();
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // The default is written back into the model, so the model itself holds it afterwards.
            if (Model.Source.IsNullOrEmpty())
            {
                Model.Source = DefaultUri;
            }

            UpdateSourceOrBinding();
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);

            _rasterScale?.Detach();

            if (BaseControl != null)
            {
                BaseControl.LoadError -= OnCefLoadError;
                BaseControl.Dispose();
            }
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            // ReSharper disable once InvertIf
            if (propertyName == nameof(Model.Source) || propertyName == nameof(Model.WebMode))
            {
                UpdateSourceOrBinding();
            }
        }

        protected void UpdateSourceOrBinding()
        {
            var source = Model.Source;

            // Any previous binding is cleared so that either a new binding or a plain value can
            // take its place.
            if (BindingOperations.IsDataBound(this, SourceProperty))
            {
                BindingOperations.ClearBinding(this, SourceProperty);
            }

            if (source != null)
            {
                // The display name event is raised for every non-null source, before it is known
                // whether it binds.
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                // When GetBinding returns null, the text falls through and is assigned as a plain
                // value.
                var binding = ContainingDesigner.GetBinding(source, false, true, UpdateItemIndexAndParametersForTemplateGeneration);
                if (binding != null)
                {
                    SetBinding(SourceProperty, binding);
                    return;
                }
            }

            Source = source;
        }

        /// <summary>
        /// Handler settings are refreshed before every navigation, so a WebMode or authentication
        /// change applies even when the address stays the same. For example, "abc" fails the
        /// absolute URI test and DefaultUri is loaded.
        /// </summary>
        protected void UpdateSource(string source)
        {
            ((BaseControl.RequestHandler as WebViewCefItemRequestHandler)!).WebMode = Model.WebMode;
            ((BaseControl.RequestHandler as WebViewCefItemRequestHandler)!).Authentication = Model.Authentication;

            if (!Uri.TryCreate(source, UriKind.Absolute, out var uri))
            {
                uri = new Uri(DefaultUri);
            }

            var newSource = uri.ToString();

            // The address changes only when the normalized URI differs; otherwise an initialized
            // browser reloads the page, ignoring its cache.
            if (newSource != BaseControl.Address && !BaseControl.IsDisposed)
            {
                BaseControl.Address = newSource;
            }
            else if (BaseControl.IsBrowserInitialized)
            {
                BaseControl.GetBrowser().Reload(true);
            }
        }

        private void OnCefLoadError(object sender, LoadErrorEventArgs args)
        {
            // Aborted loads are not logged.
            if (args.ErrorCode == CefErrorCode.Aborted)
            {
                return;
            }

            LogHelper.Error($"The website could not be loaded:\r\n\r\nError Code: {args.ErrorCode}\r\nError Message: {args.ErrorText}");
        }

        public static ControlInfo CreateModel()
        {
            return new WebViewInfo();
        }
    }
}
