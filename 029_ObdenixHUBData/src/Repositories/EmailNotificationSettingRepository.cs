/*
 * Returns the email notification settings of one user group in a single filtered query. A group
 * with no settings gives an empty list, not null.
 */
namespace Obdenix.HUB.Data.Repositories
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Models;
    using Microsoft.EntityFrameworkCore;

    public class EmailNotificationSettingRepository : Repository<EmailNotificationSetting>
    {
        public EmailNotificationSettingRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }

        public async Task<List<EmailNotificationSetting>> GetUserGroupEmailNotificationSettingsAsync(int groupId)
        {
            return await Context.EmailNotificationSettings.Where(p => p.UserGroupId == groupId).ToListAsync();
        }
    }
}
