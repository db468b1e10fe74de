/*
 * Builds a warning button that reads the zoom level and warning text from the owning block through
 * callbacks, and stores the field value as a string.
 */
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_warning_box")]
    public class FieldWarningBox : Field<FlatWarningButton>
    {
        public FieldWarningBox()
        {
            var warningButton = new FlatWarningButton();

            // Uses a zoom of 1 when there is no block or workspace surface.
            warningButton.GetZoomLevelCallback = () => SourceBlock?.Workspace.GetWorkspaceSurface()?.ZoomLevel ?? 1;

            warningButton.GetWarningTextCallback = () => SourceBlock?.Warning;

            Initialize(warningButton, null, null);
        }

        protected override object ValidateType(object newValue)
        {
            if (!(newValue is string))
                newValue = newValue?.ToString();

            // A null value becomes an empty string, and any other value is stored as its text.
            if (newValue == null)
                return string.Empty;

            return newValue;
        }
    }
}
