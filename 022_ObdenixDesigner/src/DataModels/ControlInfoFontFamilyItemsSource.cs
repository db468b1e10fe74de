/*
 * Builds the font family list for the property grid anew on each call. Three fixed names come
 * first, then every font from ObdenixCustomInternalFonts. When a project package is loaded, its
 * resource fonts are put in front of all of them. Nothing is cached, so fonts added to the package
 * appear the next time the list is requested.
 */
using Obdenix.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using ObdenixProject = Obdenix.Designer.Core.ObdenixProject;

namespace Obdenix.Designer.DataModels
{
    public class ControlInfoFontFamilyItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets collection of fonts
        /// </summary>
        /// <returns>An instance of<see cref="ItemCollection"/> collection of enum values and displayed text</returns>
        public ItemCollection GetValues()
        {
            ItemCollection result = new ItemCollection()
                                    {
                                        "Calibri",
                                        "Leelawadee UI",
                                        "Segoe UI"
                                    };

            var customSystemFonts = ObdenixCustomInternalFonts.GetFonts();
            foreach (var font in customSystemFonts)
            {
                result.Add(font);
            }

            // Package fonts are walked backwards and each is inserted at index 0, which keeps
            // their order: fonts A, B insert B then A, giving A, B ahead of the fixed names. With
            // no package the list stays as built above.
            var package = ObdenixProject.Package;
            package?.Resources.GetFonts().ForEachBackwards(fd => result.Insert(0, new Item()
                                                                              {
                                                                                  DisplayName = fd.DisplayName,
                                                                                  Value = fd.ToString()
                                                                              }));

            return result;
        }
    }
}
