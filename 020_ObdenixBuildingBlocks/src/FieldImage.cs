/*
 * Displays a fixed-size image in a block. It loads from a URI, or from an image embedded in this
 * assembly when the path begins with EmbeddedResourcePrefix. The image is decided once in the
 * constructor, and the field's value plays no part in what is shown. GetTextOverride supplies the
 * alt text as the field's text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_image")]
    public class FieldImage : Field<Image>
    {
        #region Constants

        // EmbeddedResourcePrefix is used to determine text like "~ER#:MyFolder/MyFile.png" which marks a field_image that uses an embedded resource image
        public const string EmbeddedResourcePrefix = "~ER#:";

        #endregion

        #region Public Properties

        public string AltText { get; set; }

        #endregion

        #region Construction

        public FieldImage(string imageFile, double width, double height, string altText)
        {
            StringExtensions.ThrowIfNullOrWhiteSpace(imageFile, "imageFile");

            // Empty alt text is normalised to null so GetTextOverride reports no text for it.
            AltText = altText.IsNullOrEmpty() ? null : altText;

            BitmapImage imageSource = null;
            if (imageFile.StartsWith(EmbeddedResourcePrefix))  // from embedded resource
                imageSource = GetImageFromManifest(imageFile);
            else
                imageSource = new BitmapImage(new Uri(imageFile));

            Image fieldControl = new Image
            {
                Source = imageSource,
                Width = width,
                Height = height
            };

            Initialize(fieldControl, null, null);
        }

        #endregion

        #region Protected Methods

        protected override object ValidateType(object newValue)
        {
            return (newValue as string) ?? newValue?.ToString() ?? string.Empty;
        }

        protected override string GetTextOverride()
        {
            return AltText.IsNullOrEmpty() ? null : AltText;
        }

        #endregion

        private BitmapImage GetImageFromManifest(string imageFile)
        {
            if(imageFile.StartsWith(EmbeddedResourcePrefix))
            {
                // The rest of the path is appended to the resource namespace, so "~ER#:a.png"
                // looks up "Obdenix.BuildingBlocks.Resources.Media.a.png".
                // Folder separators become dots, matching how manifest resource names are formed.
                imageFile = imageFile.Substring(FieldImage.EmbeddedResourcePrefix.Length).Replace('/', '.').Replace('\\', '.');
            }

            BitmapImage image = new BitmapImage();
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Obdenix.BuildingBlocks.Resources.Media." + imageFile))
            {
                image.BeginInit();
                image.StreamSource = s;
                // OnLoad makes EndInit read the whole stream into memory, so the bitmap stays
                // usable after the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
            }

            return image;
        }

        public static String CreateEmbeddedResourceStringFor(String imageFile)
        {
            // Example: "Icons/a.png" becomes "~ER#:Icons/a.png", which the constructor routes to
            // GetImageFromManifest.
            return EmbeddedResourcePrefix + imageFile;
        }
    }
}
