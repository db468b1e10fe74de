/*
 * Defines the MediatR request carrying a whole list file's bytes plus the settings for importing
 * it.
 */
using MediatR;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.BackgroundOperations.Handlers
{
    public sealed record ImportListRequest(
        byte[] FileBytes,
        string ContentType,
        string? Name,
        string? Delimiter,
        string Mode
    ) : IRequest<ResponseResult>;
}
