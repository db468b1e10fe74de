namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The status and error texts, in the Designer's language, that the step viewer's page shows
    /// (handed to it as JSON through pbSetTexts).
    /// </summary>
    internal record StepViewerTexts(
        string StatusNoModel,
        string StatusLoading,
        string ErrorInvalidData,
        string ErrorNotReadable,
        string ErrorTooLarge,
        string ErrorLoadFailed);
}
