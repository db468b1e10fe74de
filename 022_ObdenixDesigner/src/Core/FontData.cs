namespace Obdenix.Designer.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using Obdenix.Designer.Helpers;

    [DebuggerDisplay("{" + nameof(DisplayName) + "}")]
    internal class FontData : IEquatable<FontData>
    {
        #region Public Properties

        public string FamilyName { get; }

        public string Path { get; }

        #endregion

        #region Properties

        public string Name { get; }

        public string DisplayName { get; }

        #endregion

        #region Construction and Destruction

        public FontData(string familyName, string path)
        {
            FamilyName = familyName.GetOrThrowIfNullOrEmpty(nameof(familyName));
            // An empty path defaults to the family name plus ".ttf"; family "Roboto" with no path
            // gives "Roboto.ttf".
            Path = path.IsNullOrEmpty() ? FamilyName + ".ttf" : path;

            Name = System.IO.Path.GetFileNameWithoutExtension(Path);

            // Family "Roboto" with path "RobotoBold.ttf" gives Name "RobotoBold" and DisplayName
            // "RobotoBold - Roboto (Custom)", while path "Roboto.ttf" gives just "Roboto
            // (Custom)".
            StringBuilder displayNameBuilder = new StringBuilder();
            displayNameBuilder.Append(Name);

            if (!Name.Equals(FamilyName))
            {
                displayNameBuilder.Append(" - ");
                displayNameBuilder.Append(FamilyName);
            }

            displayNameBuilder.Append(" (Custom)");
            DisplayName = displayNameBuilder.ToString();
        }

        #endregion

        #region Public Methods and Operators

        public override bool Equals(object obj)
        {
            if (obj is FontData actual)
            {
                return actual.FamilyName.Equals(FamilyName) && actual.Path.Equals(Path);
            }

            // Here obj is not a FontData, so the reference comparison of object.Equals returns
            // false, including for null.
            return base.Equals(obj);
        }

        public bool Equals(FontData other)
        {
            return other != null && FamilyName == other.FamilyName && Path == other.Path;
        }

        /// <summary>
        /// Hashes the same two fields as Equals, so equal instances get equal hashes; unchecked
        /// lets the multiplications wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = -164035608;
                hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(FamilyName);
                return (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Path);
            }
        }

        public FontFamily ToFontFamily(string tempPackageResourcesFolderPath = null)
        {
            try
            {
                if (tempPackageResourcesFolderPath == null)
                {
                    tempPackageResourcesFolderPath = MainWindow.Current.ViewModel.TempPackageResourcesFolderPath;
                }

                if (tempPackageResourcesFolderPath == null)
                {
                    throw new InvalidOperationException($"{nameof(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath)} variable not defined.");
                }

                // The designer loads the font locally: the font file is located in the project's resources folder.
                var uri = new Uri(System.IO.Path.Combine(tempPackageResourcesFolderPath, Path));
                var converter = new FontFamilyConverter();
                var path = $"{uri}#{FamilyName}";
                return (FontFamily)converter.ConvertFromString(path);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return new FontFamily("Verdana");
            }
        }

        public string ToXaml()
        {
            // Produces the form TryParseFromXaml reads back; note "this.Path" is the file path
            // property, not System.IO.Path.
            return Constants.UriSchemePbmxData + "://Resources/" + this.Path + "#" + this.FamilyName;
        }

        public override string ToString()
        {
            if (FamilyName.IsNullOrEmpty() || Path.IsNullOrEmpty())
            {
                return "Verdana";
            }

            return $"~CF://Resources/{Path}#{FamilyName}";
        }

        #endregion

        public static bool TryParse(string text, out FontData data)
        {
            if (text != null && text.StartsWith("~CF://Resources/"))
            {
                // Replace removes the prefix wherever it occurs, and exactly one '#' is allowed,
                // so a path or family containing '#' fails to parse. parts[0] is the path and
                // parts[1] the family, matching the constructor's reversed order.
                var parts = text.Replace("~CF://Resources/", string.Empty).Split('#');

                if (parts.Length == 2)
                {
                    data = new FontData(parts[1], parts[0]);
                    return true;
                }
            }

            data = null;
            return false;
        }

        public static bool TryParseFromXaml(string text, out FontData data)
        {
            if (text != null && text.StartsWith(Constants.UriSchemePbmxData + "://Resources/"))
            {
                // Same rules as TryParse, but with the data-scheme prefix that ToXaml writes.
                var parts = text.Replace(Constants.UriSchemePbmxData + "://Resources/", string.Empty).Split('#');

                if (parts.Length == 2)
                {
                    data = new FontData(parts[1], parts[0]);
                    return true;
                }
            }

            data = null;
            return false;
        }
    }
}
