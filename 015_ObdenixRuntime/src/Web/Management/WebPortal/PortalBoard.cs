/*
 * Carries one portal board's id, title and active and default flags.
 */
namespace Obdenix.Runtime.Web.Management.WebPortal;

/// <summary>
/// As a record, two boards are equal when all four values match.
/// </summary>
internal sealed record PortalBoard(
    string Id,
    string Title,
    bool   IsActive,
    bool   IsDefault);
