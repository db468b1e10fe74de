namespace Obdenix.Designer.ConnectionManager
{
    /// <summary>
    /// A connection whose certificates travel with it when it is copied and pasted: they are gathered before the copy
    /// and stored again after the paste.
    /// </summary>
    public interface ICopyPasteCertificates
    {
        void PrepareCopyCertificates();

        void ProcessPastedCertificates();
    }
}
