
/*
 * Asks the user for consent before an AI feature runs and returns true to proceed. A saved "don't
 * ask again" setting skips the dialog, and choosing the third button saves that setting, so later
 * calls return true without asking.
 */
namespace Obdenix.Designer.Helpers;

using System.Windows;

internal static class AIConsentHelper
{
    public static bool ConfirmConsent(Window owner)
    {
        if (SettingsHelper.ReadAIConsentDontAskAgain())
        {
            return true;
        }

        var result = ThreeButtonsDialog.Call(owner, new ThreeButtonsDialogOptions()
        {
            Text    = ResourcesHelper.GetValue("_General_AIConsent_Message"),
            Button1 = ResourcesHelper.GetValue("_General_Yes"),
            Button2 = ResourcesHelper.GetValue("_General_No"),
            Button3 = ResourcesHelper.GetValue("_General_AIConsent_YesDontAskAgain"),
        });

        // Results 1 and 3 proceed; any other result, such as the second button, counts as refusal.
        switch (result)
        {
            case 1:
                return true;
            case 3:
                SettingsHelper.SaveAIConsentDontAskAgain(true);
                return true;
            default:
                return false;
        }
    }
}
