/*
 * Builds a display model of a device certificate from a Certificate, copying its thumbprint, store
 * name and validity dates and splitting the comma-separated issuer and subject strings into the
 * parts the UI shows. Parsing is best-effort: any failure leaves the affected fields null instead
 * of throwing.
 */
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    /// <summary>
    /// Models a box certificate response.
    /// </summary>
    public class BoxCertificateResponse
    {
        /// <summary>
        /// Certificate thumbprint.
        /// </summary>
        public string Thumbprint { get; set; }

        /// <summary>
        /// Certificate store name.
        /// </summary>
        public string StoreName { get; set; }

        /// <summary>
        /// Certificate issuer.
        /// </summary>
        public string Issuer { get; set; }

        /// <summary>
        /// Certificate subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Certificate valid until date.
        /// </summary>
        public DateTime NotValidAfter { get; set; }

        /// <summary>
        /// Certificate valid from date.
        /// </summary>
        public DateTime NotValidBefore { get; set; }

        /// <summary>
        /// Certificate issuer common name.
        /// </summary>
        public string IssuerCommonName { get; set; }

        /// <summary>
        /// Certificate issuer organization.
        /// </summary>
        public string IssuerOrganization { get; set; }

        /// <summary>
        /// Certificate issuer organization unit.
        /// </summary>
        public string IssuerOrganizationUnit { get; set; }

        /// <summary>
        /// Certificate issuer country.
        /// </summary>
        public string IssuerCountry { get; set; }

        /// <summary>
        /// Certificate issuer state.
        /// </summary>
        public string IssuerState { get; set; }
        
        /// <summary>
        /// Fills every property in one pass. Issuer parts are matched by prefix, and if a prefix
        /// occurs more than once, the last occurrence wins.
        /// </summary>
        public BoxCertificateResponse(Certificate deviceModel)
        {
            Thumbprint = deviceModel.Thumbprint;
            // StoreName arrives as a number and is cast to EStoreName. An undefined value still
            // converts, and ToString then yields the number as text.
            StoreName = ((EStoreName)deviceModel.StoreName).ToString();
            Issuer = deviceModel.Issuer;
            NotValidAfter = deviceModel.NotAfter;
            NotValidBefore = deviceModel.NotBefore;

            // Covers a null Issuer: Split then throws, the catch swallows it, and all Issuer* name
            // fields stay null.
            try
            {
                // Each part is trimmed so that prefixes still match after ", ". For example,
                // "CN=Root CA, O=Example Org, C=DE" gives IssuerCommonName "Root CA",
                // IssuerOrganization "Example Org" and IssuerCountry "DE".
                var issuerList = Issuer.Split(',').Select(p => p.Trim()).ToList();

                foreach (var issuer in issuerList)
                {
                    try
                    {
                        if (issuer.StartsWith("CN="))
                        {
                            IssuerCommonName = issuer.Substring(3);
                        }

                        if (issuer.StartsWith("OU="))
                        {
                            IssuerOrganizationUnit = issuer.Substring(3);
                        }

                        // Does not catch "OU=" parts, because their second character is 'U' rather
                        // than '='. The prefix length passed to Substring must match the prefix
                        // checked, 3 for two-letter keys and 2 for one-letter keys.
                        if (issuer.StartsWith("O="))
                        {
                            IssuerOrganization = issuer.Substring(2);
                        }

                        if (issuer.StartsWith("S="))
                        {
                            IssuerState = issuer.Substring(2);
                        }

                        if (issuer.StartsWith("C="))
                        {
                            IssuerCountry = issuer.Substring(2);
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Guarded separately so that a malformed or null Subject does not undo the issuer
            // fields parsed above.
            try
            {
                var subjectList = deviceModel.Subject.Split(',').Select(p => p.Trim()).ToList();

                foreach (var subject in subjectList)
                {
                    try
                    {
                        // Only the CN part is kept, so the Subject property holds the subject's
                        // common name, not the full subject string, and stays null when no CN is
                        // present.
                        if (subject.StartsWith("CN="))
                        {
                            Subject = subject.Substring(3);
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
