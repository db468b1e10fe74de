/*
 * Supplies the six tag choices used by the tag selector and tag menu. A static dictionary maps
 * each tag name, Tag1 to Tag6, to a brush taken from the application's resources.
 * GetTagColorChoices then builds a new collection of TagColorChoice objects from that mapping, all
 * unselected. Callers therefore get independent selection state but share the same brush objects.
 * The resource lookups happen once, when the class is first used, so the application and its
 * resource dictionaries must already be loaded by then.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    public class TagColorChoiceHelper
    {
        /// <summary>
        /// Filled once by the static initializer. Each entry casts a resource to SolidColorBrush,
        /// so a resource of another brush type makes the cast throw during type initialization.
        /// </summary>
        public static Dictionary<string, SolidColorBrush> TagToBrushMapping = new()
        {
            { "Tag1", (SolidColorBrush)Application.Current.Resources["PackageExplorerTagBrush1"] },
            { "Tag2", (SolidColorBrush)Application.Current.Resources["PackageExplorerTagBrush2"] },
            { "Tag3", (SolidColorBrush)Application.Current.Resources["PackageExplorerTagBrush3"] },
            { "Tag4", (SolidColorBrush)Application.Current.Resources["PackageExplorerTagBrush4"] },
            { "Tag5", (SolidColorBrush)Application.Current.Resources["PackageExplorerTagBrush5"] },
            { "Tag6", (SolidColorBrush)Application.Current.Resources["PackageExplorerTagBrush6"] },
        };

        /// <summary>
        /// Each call allocates new choice objects, so toggling one caller's choices never changes
        /// another's, while the brushes come from the shared dictionary.
        /// </summary>
        public static ObservableCollection<TagColorChoice> GetTagColorChoices()
        {
            var tagColorChoices = new ObservableCollection<TagColorChoice>()
            {
                new TagColorChoice
                {
                    // Indexing by key means a name missing from the mapping throws
                    // KeyNotFoundException rather than yielding a null brush.
                    Color = TagToBrushMapping["Tag1"],
                    IsSelected = false,
                    TagName = "Tag1"
                },
                new TagColorChoice
                {
                    Color = TagToBrushMapping["Tag2"],
                    IsSelected = false,
                    TagName = "Tag2"
                },
                new TagColorChoice
                {
                    Color = TagToBrushMapping["Tag3"],
                    IsSelected = false,
                    TagName = "Tag3"
                },
                new TagColorChoice
                {
                    Color = TagToBrushMapping["Tag4"],
                    IsSelected = false,
                    TagName = "Tag4"
                },
                new TagColorChoice
                {
                    Color = TagToBrushMapping["Tag5"],
                    IsSelected = false,
                    TagName = "Tag5"
                },
                new TagColorChoice
                {
                    Color = TagToBrushMapping["Tag6"],
                    IsSelected = false,
                    TagName = "Tag6"
                }
            };
            // The collection is in Tag1 to Tag6 order, which is the order callers display and
            // search it in.
            return tagColorChoices;
        }
    }
}
