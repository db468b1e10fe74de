/*
 * Names the wizard's steps and end states; Components has underlying value zero.
 */
namespace Obdenix.HUB.Setup.Pages;

public enum WizardStep
{
    Components,
    UserAuthentication,
    InstallationFolder,
    Installation,
    Finished,
    Cancelled,
    Failed
}
