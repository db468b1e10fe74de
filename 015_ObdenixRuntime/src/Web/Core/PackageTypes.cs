namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Licence level of a package (the level part of its decrypted "ID:Level" key). BadLicense is -1 and None is 0;
/// the members after None are numbered 1 to 5 in the order written, as the stored keys expect.
/// </summary>
public enum License { BadLicense = -1, None = 0, Professional, Enterprise, Temporary, Basic, Community }

/// <summary>Single-viewer behaviour of a package (the manifest's ViewerMode).</summary>
public enum SingleViewerPolicy { None, Reject, Takeover }
