/*
 * Routed event arguments that carry the new comment text along with the routed event and its
 * source.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class CommentTextChangedRoutedEventArgs : RoutedEventArgs
    {
        public string CommentText { get; }

        public CommentTextChangedRoutedEventArgs(RoutedEvent routedEvent, object source, string commentText) :
            base(routedEvent, source)
        {
            CommentText = commentText;
        }
    }
}
