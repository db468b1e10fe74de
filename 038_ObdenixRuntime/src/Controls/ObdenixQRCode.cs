/*
 * Renders Value as a QR code, or as a Code 128 barcode when Type is "Code_128", into a WPF Image.
 * OnInitialized builds the ZXing writer from Type, Width, Height and Color; later size changes
 * patch its options and color changes swap the renderer's brush. UpdateValue, called from
 * UpdateVisual and on Value changes, draws a GDI+ bitmap with the nested renderer, converts it
 * through an HBITMAP into a frozen BitmapSource, and frees that handle.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using Obdenix.Common.Logging;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

// ReSharper disable ConvertToAutoProperty
// ReSharper disable ConvertToAutoPropertyWithPrivateSetter

namespace Obdenix.Runtime.Controls
{
    public class ObdenixQRCode : ObdenixControl<System.Windows.Controls.Image>
    {        
        /// <summary>
        /// The field initializer means property changes that arrive before OnInitialized still find
        /// a writer.
        /// </summary>
        private BarcodeWriter<Bitmap> _barcodeWriter = new BarcodeWriter<Bitmap>();

        private const string _defaultValue = "http://www.vendor.example";

        #region binding

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(ObdenixQRCode), new PropertyMetadata(_defaultValue, OnValuePropertyChanged));

        public string Value
        {
            get
            {
                return (string)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObdenixQRCode obdenixQRCode = (ObdenixQRCode)d;

            obdenixQRCode.OnValueChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Value changes after the template is applied redraw the image at once.
        /// </summary>
        protected virtual void OnValueChanged(string oldValue, string newValue)
        {
            // Only act when template is already applied (i.e. not inital setting of dependency property)
            if (TemplateApplied)
            {
                // Rebuild code
                UpdateValue();
            }
        }

        /// <summary>
        /// Type has no change callback and is read only in OnInitialized, so changing it later
        /// keeps the existing format; its default is the same text as Value's default, which
        /// selects QR_CODE.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(string), typeof(ObdenixQRCode), new PropertyMetadata(_defaultValue));

        public string Type
        {
            get
            {
                return (string)GetValue(TypeProperty);
            }
            set
            {
                SetValue(TypeProperty, value);
            }
        }

        public static readonly DependencyProperty OnBorderBrushProperty = DependencyProperty.Register("Color", typeof(string), typeof(ObdenixQRCode), new PropertyMetadata(OnColorPropertyChanged));

        public string Color
        {
            get
            {
                return (string)GetValue(OnBorderBrushProperty);
            }
            set
            {
                SetValue(OnBorderBrushProperty, value);
            }
        }

        private static void OnColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObdenixQRCode qrCode = (ObdenixQRCode)d;

            qrCode.OnColorChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnColorChanged(string oldValue, string newValue)
        {
            // Replaces the brush on the existing renderer without redrawing, so the new color
            // shows on the next UpdateValue, for example after a Value change; FromHtml accepts
            // forms such as "#FF0000" or named colors.
            if (TemplateApplied)
            {
                (_barcodeWriter.Renderer as SimpleBitmapRenderer).Color = new SolidBrush(System.Drawing.ColorTranslator.FromHtml(newValue)); 
            }


        }

        #endregion

        public ObdenixQRCode()
        {
            DefaultStyleKey = typeof(ObdenixQRCode);


        }


        /// <summary>
        /// The writer is rebuilt here once Type, Width, Height and Color from markup are set. An
        /// unset Width or Height (NaN) becomes 0, which the renderer raises to 1 pixel, and an
        /// empty Color gives black.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            _barcodeWriter = new BarcodeWriter<Bitmap>
            {
                Format = Type.Equals("Code_128") ? BarcodeFormat.CODE_128 : BarcodeFormat.QR_CODE,
                Options = new EncodingOptions
                {
                    Width = double.IsNaN(Width) ? 0 : Convert.ToInt32(Width),
                    Height = double.IsNaN(Height) ? 0 : Convert.ToInt32(Height),
                    Margin = 1,                
                    NoPadding = true
                },
                Renderer = new SimpleBitmapRenderer(new SolidBrush(string.IsNullOrEmpty(Color) ? System.Drawing.Color.Black : System.Drawing.ColorTranslator.FromHtml(Color)))
            };
        }

        /// <summary>
        /// Keeps the writer's size in step with Width and Height; the value goes through
        /// invariant-culture text and is truncated, so 120.7 becomes 120.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name.Equals(nameof(Height)))
            {
                _barcodeWriter.Options.Height = (int)double.Parse(e.NewValue.ToString(),CultureInfo.InvariantCulture);
            }else if(e.Property.Name.Equals(nameof(Width)))
            {
                _barcodeWriter.Options.Width = (int)double.Parse(e.NewValue.ToString(), CultureInfo.InvariantCulture);
            }

            
                
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateValue();
            
        }

        /// <summary>
        /// An empty or whitespace Value is encoded as the default instead. Any error, including a
        /// null bitmap from the renderer, is logged rather than thrown.
        /// </summary>
        protected virtual void UpdateValue()
        {
            try
            {
                using (Bitmap bitmap = _barcodeWriter.Write(string.IsNullOrWhiteSpace(Value) ? _defaultValue : Value))
                {
                    bitmap.MakeTransparent();

                    // GetHbitmap creates a GDI object that the garbage collector does not free;
                    // the finally releases it with DeleteObject even if the conversion fails.
                    IntPtr ip = bitmap.GetHbitmap();

                    try
                    {
                        BitmapSource bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                        // Freezing makes the image read-only, so it can be used from other threads
                        // and needs no change tracking.
                        if (bs.CanFreeze)
                        {
                            bs.Freeze();
                        }

                        BaseControl.Source = bs;
                    }
                    finally
                    {
                        DeleteObject(ip);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);




        /// <summary>
        /// Draws a barcode matrix into a GDI+ bitmap of the size given by the options, filling set
        /// modules with the Color brush on a transparent background.
        /// </summary>
        public class SimpleBitmapRenderer : IBarcodeRenderer<Bitmap>
        {
            public Brush Color { get; set; }

            public SimpleBitmapRenderer(Brush color)
            {
                Color = color;
            }

            /// <summary>
            /// Returns null for a null or empty matrix; null options fall back to the matrix size,
            /// and each side is at least 1 pixel.
            /// </summary>
            public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
            {
                if (matrix == null || matrix.Width <= 0 || matrix.Height <= 0)
                    return null;

                int width = Math.Max(options?.Width ?? matrix.Width, 1);
                int height = Math.Max(options?.Height ?? matrix.Height, 1);

                // Only these five formats are drawn as one-dimensional bars; every other format
                // takes the square branch.
                bool isLinear = format == BarcodeFormat.CODABAR
                    || format == BarcodeFormat.CODE_39
                    || format == BarcodeFormat.CODE_128
                    || format == BarcodeFormat.EAN_13
                    || format == BarcodeFormat.ITF;

                if (isLinear)
                {
                    // Linear (horizontal) barcodes: one column per matrix entry,
                    // stretched vertically to the desired height.
                    float columnWidth = (float)width / matrix.Width;
                    // Only row 0 is read, and each set entry becomes a full-height bar; for
                    // example 200 pixels over 100 columns gives bars 2 pixels wide.
                    Bitmap bitmap = new Bitmap(width, height);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                    {

                        g.Clear(System.Drawing.Color.Transparent);

                        for (int x = 0; x < matrix.Width; x++)
                        {
                            if (matrix[x, 0])
                            {
                                g.FillRectangle(Color, x * columnWidth, 0, columnWidth, height);
                            }
                        }

                        return bitmap;
                    }
                }
                else
                {
                    // Matrix (square) barcodes: uniform scale, content centered.
                    float moduleSize = Math.Min((float)width / matrix.Width, (float)height / matrix.Height);
                    // moduleSize is the largest scale that fits both sides, and the leftover space
                    // is split evenly as margins; for example 200x150 pixels and a 25x25 matrix
                    // give 6, content 150x150, offsetX 25 and offsetY 0.
                    int contentWidth = (int)(matrix.Width * moduleSize);
                    int contentHeight = (int)(matrix.Height * moduleSize);
                    int offsetX = (width - contentWidth) / 2;
                    int offsetY = (height - contentHeight) / 2;

                    Bitmap bitmap = new Bitmap(width, height);
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {

                        graphics.Clear(System.Drawing.Color.Transparent);

                        for (int y = 0; y < matrix.Height; y++)
                        {
                            for (int x = 0; x < matrix.Width; x++)
                            {
                                if (matrix[x, y])
                                {
                                    graphics.FillRectangle(Color, offsetX + x * moduleSize, offsetY + y * moduleSize, moduleSize, moduleSize);
                                }
                            }
                        }

                        return bitmap;
                    }
                }
                
                
            }

            /// <summary>
            /// Overload without options, so the bitmap is drawn at the matrix's own size.
            /// </summary>
            public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
            {
                return Render(matrix, format, content, null);
            }
        }
    }
}
