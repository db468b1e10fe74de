/*
 * Reads box state logs in two ways: the latest entry for one box, and a last-24-hours view for
 * each box that a user's group can see. The daily view loads and sorts the group's boxes, then
 * fetches all recent logs in one query and splits them by box in memory.
 */
namespace Obdenix.HUB.Data.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.EntityFrameworkCore;
    using Models;

    public class BoxStateLogRepository : Repository<BoxStateLog>
    {
        public BoxStateLogRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }

        public Task<BoxStateLog> GetLastLogAsync(int boxId)
        {
            // Sorting newest first before the filter makes the first match the box's latest log,
            // or null if the box has none.
            return Entities.OrderByDescending(p => p.LogDate).FirstOrDefaultAsync(p => p.BoxId == boxId);
        }

        public async Task<Dictionary<Box, List<BoxStateLog>>> GetLastDayLogsAsync(int userId)
        {
            Dictionary<Box, List<BoxStateLog>> logs = new Dictionary<Box, List<BoxStateLog>>();
            List<BoxStateLog> states;

            // Only the first group membership found for the user is used.
            var userGroupUser = await Context.UserGroupUsers.FirstOrDefaultAsync(p => p.UserId == userId);
            var userGroupId = userGroupUser?.UserGroupId;
            var boxIds = Context.UserGroupBoxes
                .Where(p => p.UserGroupId == userGroupId)
                .Select(p => p.BoxId).ToList();
            var boxes = await Context.Boxes
                .Where(p => boxIds.Contains(p.BoxId))
                .Include(p => p.UserGroupBoxes)
                .ThenInclude(p => p.BoxGroup)
                .ToListAsync();
            // Sorting IsDefault descending puts the boxes in the default group first, since true
            // sorts above false; the rest follow by group name.
            boxes = boxes
                .OrderByDescending(p => p.UserGroupBoxes
                    .Where(a => a.UserGroupId == userGroupId)
                    .FirstOrDefault().BoxGroup.IsDefault)
                .ThenBy(p => p.UserGroupBoxes
                    .Where(a => a.UserGroupId == userGroupId)
                    .FirstOrDefault().BoxGroup.Name)
                .ToList();

            // With the clock at 15:00, the cutoff is 15:00 the day before.
            var date = DateTime.Now.AddHours(-24);
            states = await Entities
                .OrderByDescending(p => p.LogDate)
                .Where(p => p.LogDate > date)
                .ToListAsync();
            foreach (var box in boxes)
            {
                var boxList = new List<BoxStateLog>();
                boxList.AddRange(states.OrderByDescending(p => p.LogDate).Where(p => p.BoxId == box.BoxId));
                if (boxList.Count == 0)
                {
                    // A box with no log in the window gets its latest older entry, re-dated to
                    // midnight today, so it still shows a state.
                    var first = Entities.OrderByDescending(p => p.LogDate)
                        .FirstOrDefault(p => p.BoxId == box.BoxId);
                    if (first != null)
                    {
                        first.LogDate = DateTime.Now.Date;
                        boxList.Add(first);
                    }
                }

                // Each box's list is returned oldest first.
                logs.Add(box, boxList.OrderBy(p => p.LogDate).ToList());
            }

            return logs;
        }
    }
}
