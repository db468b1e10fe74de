/*
 * Lists three text block orientations, with Vertical as the default 0.
 */
namespace Obdenix.Designer.DataModels
{
    public enum TextBlockOrientations
    {
        Vertical = 0,
        Horizontal = 1,
        HorizontalMirrored = 2
    }
}
