/*
 * A resource editor that passes the PDF info type and true to its base constructor.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

internal class PDFResourcePropertyEditor : ResourcePropertyEditor
{
    public PDFResourcePropertyEditor()
        : base(ResourceInfoTypes.PDF, true)
    {
    }
}
