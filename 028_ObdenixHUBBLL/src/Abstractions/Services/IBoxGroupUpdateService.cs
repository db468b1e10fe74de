using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    // Service for box group update actions
    public interface IBoxGroupUpdateService
    {
        // Get sheduled updates
        Task<ResponseResult> GetBoxGroupScheduledUpdateAsync(int boxGroupId);

        // Add a scheduled update
        Task<ResponseResult> AddBoxGroupScheduledUpdateAsync(int boxGroupId, DateTime dateTime);

        // Delete scheduled updates
        Task<ResponseResult> DeleteBoxGroupScheduledUpdateAsync(int boxGroupId);

        /// <summary>
        /// Looks for boxes in groups whose scheduled update did not complete as expected.
        /// </summary>
        Task<ResponseResult> CheckBoxGroupUpdateIssuesAsync();

        /// <summary>
        /// Clears the issues reported by CheckBoxGroupUpdateIssuesAsync.
        /// </summary>
        Task<ResponseResult> DismissBoxGroupUpdateIssuesAsync();
    }
}
