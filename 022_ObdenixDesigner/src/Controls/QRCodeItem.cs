/*
 * Draws the model's Value as a QR code or a Code 128 barcode through a ZXing writer and shows it
 * in a WPF Image. The writer is built in InitializeTemplate, rebuilt when Type changes, and its
 * brush or size options are adjusted for other edits. UpdateValue encodes the text to a GDI
 * bitmap, copies it into a frozen BitmapSource and frees the GDI handle. If any step fails, a
 * packaged default image is shown. Width and Height edits only update the writer options; the
 * picture is redrawn when a resize finishes or a resize thumb is double-clicked.
 * SimpleBitmapRenderer paints the modules in Model.Color on a transparent background.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using ZXing;
using ZXing.Common;
using ZXING = ZXing;
using ZXING_RENDERING = ZXing.Rendering;
using COLOR = System.Drawing.Color;
using COLOR_TRANS = System.Drawing.ColorTranslator;
using FormatSharpBitmap = ZXing.BarcodeFormat;

namespace Obdenix.Designer.Controls
{
    class QRCodeItem: DesignerControl<System.Windows.Controls.Image, QRCodeInfo>, IResizeAction, IResizeUpdate
    {
        private ZXing.BarcodeWriter<Bitmap> _barcodeWriter;

        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap returns, which the caller must
        /// release.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        static QRCodeItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QRCodeItem), new FrameworkPropertyMetadata(typeof(QRCodeItem)));
        }

        public QRCodeItem() : this(new QRCodeInfo())
        {
        }

        public QRCodeItem(QRCodeInfo model) : base(model)
        {
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            createBarcodeWriter();
        }

        private void createBarcodeWriter()
        {
            // Code_128 selects CODE_128; every other type falls back to QR_CODE. Sizes use
            // Convert.ToInt32, which rounds: a width of 99.6 gives 100. The Width and Height
            // branches below use a cast, which truncates it to 99.
            _barcodeWriter = new ZXing.BarcodeWriter<Bitmap>()
            {
                Format = Model.Type == PBBarcodeFormat.Code_128 ? FormatSharpBitmap.CODE_128 : FormatSharpBitmap.QR_CODE,
                Options = new EncodingOptions
                {
                    Width = Convert.ToInt32(Model.Width),
                    Height = Convert.ToInt32(Model.Height),
                    Margin = 0,
                    NoPadding = true
                },
                Renderer = new SimpleBitmapRenderer(new System.Drawing.SolidBrush(COLOR_TRANS.FromHtml(Model.Color)))
            };
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateValue();
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            if (propertyName == "Value" || propertyName == "Color")
            {
                // Value and Color share this branch. The brush is replaced even for a Value edit.
                if (_barcodeWriter?.Renderer is SimpleBitmapRenderer simpleBitmapRenderer)
                    simpleBitmapRenderer.Color =
                        new System.Drawing.SolidBrush(COLOR_TRANS.FromHtml(Model.Color));
                UpdateValue();
            }
            else if (propertyName == "Type")
            {
                createBarcodeWriter();
                UpdateValue();
            }
            else if (propertyName == "Width")
            {
                // Changing only the options does not redraw; the new size takes effect on the next
                // UpdateValue.
                _barcodeWriter.Options.Width = (int)Model.Width;
            }
            else if (propertyName == "Height")
            {
                _barcodeWriter.Options.Height = (int)Model.Height;
            }
        }

        protected virtual void UpdateValue()
        {
            ImageSource bitmapImage = null;
            try
            {
                // An empty or whitespace Value encodes a fixed text instead, so the control never
                // draws an empty barcode.
                using (var img = _barcodeWriter.Write(string.IsNullOrWhiteSpace(Model.Value)
                           ? "http://www.vendor.example"
                           : Model.Value))
                {
                    var handle = img.GetHbitmap();
                    try
                    {
                        var newImg = Imaging.CreateBitmapSourceFromHBitmap(
                            handle,
                            IntPtr.Zero,
                            Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
                        // A frozen source is immutable and can be shared across threads.
                        if (newImg.CanFreeze)
                        {
                            newImg.Freeze();
                        }

                        bitmapImage = newImg;
                    }
                    finally
                    {
                        // In finally so the handle is freed even when the conversion throws.
                        DeleteObject(handle);
                    }
                }
            }
            catch
            {
                // Any exception from writing or converting, including text the chosen format
                // cannot encode, shows this packaged image instead.
                bitmapImage =
                    (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/Images/DefaultImage.png");
            }

            BaseControl.Source = bitmapImage;
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
        }

        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            var widthChanged = false;
            var heightChanged = false;
            // Corner thumbs adopt both rendered dimensions and side thumbs only one. Any other
            // thumb value changes nothing and skips the redraw.
            if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
            {
                widthChanged = true;
                heightChanged = true;
            }
            else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
            {
                widthChanged = true;
            }
            else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
            {
                heightChanged = true;
            }

            if (widthChanged || heightChanged)
            {
                if( widthChanged )
                {
                    Model.Width = BaseControl.ActualWidth;
                }
                if (heightChanged)
                {
                    Model.Height = BaseControl.ActualHeight;
                }
                UpdateValue();
            }
        }

        public virtual void UpdateAfterResizeFinished()
        {
            UpdateValue();
        }

        public class SimpleBitmapRenderer : ZXING_RENDERING.IBarcodeRenderer<Bitmap>
        {
            public System.Drawing.Brush Color { get; set; }

            public SimpleBitmapRenderer(System.Drawing.Brush color)
            {
                Color = color;
            }

            public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
            {
                return Render(matrix, format, content, null);
            }

            public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
            {
                // An empty matrix yields null, which makes the Write call fail and UpdateValue
                // show its default image.
                if (matrix == null || matrix.Width <= 0 || matrix.Height <= 0)
                {
                    return null;
                }

                // Option sizes win over matrix sizes and are kept at least 1.
                var width = Math.Max(options?.Width ?? matrix.Width, 1);
                var height = Math.Max(options?.Height ?? matrix.Height, 1);

                // The writer here only produces CODE_128 (one-dimensional) or QR_CODE
                // (two-dimensional).
                var is1D = format == ZXING.BarcodeFormat.CODABAR ||
                           format == ZXING.BarcodeFormat.CODE_128 ||
                           format == ZXING.BarcodeFormat.CODE_39 ||
                           format == ZXING.BarcodeFormat.ITF || format == ZXING.BarcodeFormat.EAN_13;

                if (is1D)
                {
                    // Bars stretch to fill the full width. A width of 200 and a matrix 100 wide
                    // give bars 2 pixels wide, and column x covers 2x to 2x+2. Only matrix row 0
                    // is read, and each bar spans the full height.
                    var barWidth = (float)width / matrix.Width;
                    var bmp = new Bitmap(width, height);
                    using (var graphics = System.Drawing.Graphics.FromImage(bmp))
                    {
                        graphics.Clear(COLOR.Transparent);
                        for (var x = 0; x < matrix.Width; x++)
                        {
                            if (matrix[x, 0])
                            {
                                graphics.FillRectangle(Color, x * barWidth, 0, barWidth, height);
                            }
                        }
                        return bmp;
                    }
                }

                // One scale for both axes keeps modules square. With 200×100 and a 25×25 matrix
                // the scale is min(8, 4) = 4, the drawing is 100×100, offsetX is 50 and offsetY is
                // 0.
                var scale = Math.Min((float)width / matrix.Width, (float)height / matrix.Height);   
                var scaledWidth = (int)(matrix.Width * scale);   
                var scaledHeight = (int)(matrix.Height * scale);  

                // Berechne den Offset, um die skalierte Matrix zu zentrieren 
                var offsetX = (width - scaledWidth) / 2;     
                var offsetY = (height - scaledHeight) / 2;   
                var scaledBmp = new Bitmap(width, height);    
                using (var graphics = System.Drawing.Graphics.FromImage(scaledBmp))        
                {            
                    graphics.Clear(COLOR.Transparent);           
                    for (var y = 0; y < matrix.Height; y++)      
                    {           
                        for (var x = 0; x < matrix.Width; x++)    
                        {     
                            if (matrix[x, y])      
                            {       
                                graphics.FillRectangle(Color, offsetX + x * scale, offsetY + y * scale, scale, scale);      
                            }       
                        }       
                    }     
                return scaledBmp;  
                }  
            }  
        }

        public static ControlInfo CreateModel()
        {
            return new QRCodeInfo();
        }
    }
}
