/*
 * Names the built-in text styles as lowercase keys. FontManager compares style names against Title
 * and SubTitle to route updates to shadow frames.
 */
namespace Obdenix.Designer.Core
{
    using System.Collections.Generic;

    internal static class DefaultFonts
    {
        public static string Button = "button";
        public static string Small = "small";
        public static string Default = "default";
        public static string Header1 = "header1";
        public static string Header2 = "header2";
        public static string Header3 = "header3";
        public static string Title = "title";
        public static string SubTitle = "subtitle";

        /// <summary>
        /// List copies the field values at initialization, so reassigning a field later does not
        /// change List.
        /// </summary>
        public static string[] List = new[] { Small, Default, Header1, Header2, Header3, Title, SubTitle, Button };
    }
}
