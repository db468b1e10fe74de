namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// How items can be dragged between the styled lists (list view 2, tile view 2) of a screen.
    /// Lists that share a GroupKey exchange items (Groups) or, for tile views, receive copies of
    /// the items dragged out of this one (CloneFromHere). The Designer writes the name into the
    /// screen's XAML.
    /// </summary>
    public enum DragAndDropMode
    {
        None = 0,
        Groups,
        CloneFromHere
    }
}
