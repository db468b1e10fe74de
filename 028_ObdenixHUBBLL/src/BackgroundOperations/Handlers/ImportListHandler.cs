/*
 * Handles a background list import by wrapping the uploaded bytes in a memory stream and passing
 * it, with content type, name, delimiter and mode, to the shared variable list service. The
 * service's ResponseResult is returned unchanged.
 */
using MediatR;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.BackgroundOperations.Handlers
{
    internal sealed class ImportListHandler
        : IRequestHandler<ImportListRequest, ResponseResult>
    {
        private ISharedVariableListService _listService;

        public ImportListHandler(ISharedVariableListService listService)
        {
            _listService = listService;
        }

        public async Task<ResponseResult> Handle(ImportListRequest request, CancellationToken cancellationToken)
        {
            // Because the return awaits the import, the stream is disposed only after the service
            // has finished reading it.
            await using var stream = new MemoryStream(request.FileBytes);

            return await _listService.ImportSharedVariableListData(
                stream, request.ContentType, request.Name, request.Delimiter, request.Mode);
        }
    }
}
