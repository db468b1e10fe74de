/*
 * Defines the MediatR request naming the branch whose box runtime update gets downloaded.
 */
using MediatR;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.BackgroundOperations.Handlers
{
    public sealed record DownloadBoxRuntimeUpdateRequest(
        string Branch
    ) : IRequest<ResponseResult>;
}
