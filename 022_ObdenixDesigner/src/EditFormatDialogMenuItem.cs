/*
 * Pairs a display title with a FormatConverterTypes value, and the two-argument constructor
 * rejects a null or whitespace title.
 */
using System;

namespace Obdenix.Designer
{
    class EditFormatDialogMenuItem
    {
        public String Title { get; set; }
        public FormatConverterTypes Type { get; set; }

        public EditFormatDialogMenuItem()
        {
        }

        public EditFormatDialogMenuItem(String title, FormatConverterTypes type)
        {
            Title = title.GetOrThrowIfNullOrWhiteSpace(nameof(title));
            Type = type;
        }
    }
}
