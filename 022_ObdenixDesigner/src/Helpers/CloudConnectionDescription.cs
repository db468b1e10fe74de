namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// An edge device's cloud configuration as its "/cloudConnection" endpoint returns it. Nothing reads its fields
    /// yet, so none are declared.
    /// </summary>
    public class CloudConnectionDescription
    {
    }
}
