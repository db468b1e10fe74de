/*
 * Builds a selection dialog, owned by the given window, that offers a fixed set of
 * regular-expression presets for validating text input. Each entry pairs a key, a label fetched
 * from ResourcesHelper for a resource key together with the pattern, and the pattern itself.
 * Entries are added in the order written.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Opc.Ua;

namespace Obdenix.Designer.Helpers
{
    internal static class DialogHelper
    {
        public static SelectElementFromListDialog GetRegexDialog(Window owner)
        {
            // Setting Owner ties the dialog to the calling window.
            var d = new SelectElementFromListDialog { Owner = owner };

            {
                // Each entry sits in its own block, so its constant is visible only there. This
                // pattern matches "3.5", "3,5" and "42", but not ".5" or "-1".
                const string Decimalnumber = @"^\d+([.,]\d+)?$";
                d.AddEntry("decimalNumber", ResourcesHelper.GetValue("TextBoxInfoEditor_DecimalNumber_0", Decimalnumber), Decimalnumber);
            }
            {
                const string Integernumber = @"^\d+$";
                d.AddEntry("integerNumber", ResourcesHelper.GetValue("TextBoxInfoEditor_IntegerNumber_0", Integernumber), Integernumber);
            }
            {
                const string Email = @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
                d.AddEntry("email", ResourcesHelper.GetValue("TextBoxInfoEditor_Email_0", Email), Email);
            }
            {
                // The hour may be one digit or 00–23 and minutes 00–59: "9:05" and "23:59" match,
                // "24:00" does not.
                const string Time = "^(?:\\d|[01]\\d|2[0-3]):[0-5]\\d$";
                d.AddEntry("time", ResourcesHelper.GetValue("TextBoxInfoEditor_Time_0", Time), Time);
            }
            {
                // A plus sign followed by 7 to 15 digits, with at most one space after each digit
                // except the last: "+49 30 1234" matches.
                const string Phonenumber = @"^\+(?:[0-9] ?){6,14}[0-9]$";
                d.AddEntry("phoneNumber", ResourcesHelper.GetValue("TextBoxInfoEditor_InternationalPhoneNumber_0", Phonenumber), Phonenumber);
            }
            {
                // Day and month ranges are checked separately in the form dd.mm.yyyy, so
                // "12.03.2024" matches.
                const string Dateds = @"^(0[1-9]|[12][0-9]|3[01])\.(0[1-9]|1[0-2])\.\d{4}$";
                d.AddEntry("dateDE", ResourcesHelper.GetValue("TextBoxInfoEditor_DateDE_0", Dateds), Dateds);
            }
            {
                // Month first, then day, and only years 1900–2099 match, e.g. "03/12/2024".
                const string Dateen = @"^(0[1-9]|1[0-2])\/(0[1-9]|1\d|2\d|3[01])\/(19|20)\d{2}$";
                d.AddEntry("dateEN", ResourcesHelper.GetValue("TextBoxInfoEditor_DateEN_0", Dateen), Dateen);
            }
            {
                const string Max6chars = "^.{0,6}$";
                d.AddEntry("max6Chars", ResourcesHelper.GetValue("TextBoxInfoEditor_Max6Chars_0", Max6chars), Max6chars);
            }
            {
                const string Textunderlinetext = "^[A-Za-z]+_[A-Za-z]+$";
                d.AddEntry("textUnderlineText", ResourcesHelper.GetValue("TextBoxInfoEditor_TextUnderlineText_0", Textunderlinetext), Textunderlinetext);
            }
            {
                // The first character must be 1–9, so "0abc" does not match while "7abc" does.
                const string Startswithnumber = "^[1-9]+.*$";
                d.AddEntry("beginsWithNumber", ResourcesHelper.GetValue("TextBoxInfoEditor_StartsWithNumber_0", Startswithnumber), Startswithnumber);
            }
            {
                const string Endswithdot = @"^.*\.$";
                d.AddEntry("endsWithDot", ResourcesHelper.GetValue("TextBoxInfoEditor_EndsWithDot_0", Endswithdot), Endswithdot);
            }
            {
                // Needs at least one character and no digit anywhere.
                const string Nonumbers = @"^(\D)+$";
                d.AddEntry("noNumbers", ResourcesHelper.GetValue("TextBoxInfoEditor_NoNumbers_0", Nonumbers), Nonumbers);
            }

            return d;
        }
    }
}
