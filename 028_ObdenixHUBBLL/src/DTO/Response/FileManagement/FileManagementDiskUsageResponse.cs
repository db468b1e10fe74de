/*
 * Reports total disk usage, its limit and how much of it belongs to inactive file versions.
 */
namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public class FileManagementDiskUsageResponse
    {
        public FileManagementDiskUsageResponse(long usage, long activeVersionDiskUsage, long usageLimit)
        {
            diskUsage = usage;
            diskUsageLimit = usageLimit;
            // Derived as total minus active, e.g. usage 1000 and active 600 give 400; it goes
            // negative if active exceeds usage.
            inactiveVersionDiskUsage = usage - activeVersionDiskUsage;
        }

        public long diskUsage { get; set; }

        public long inactiveVersionDiskUsage { get; set; }

        public long diskUsageLimit { get; set; }
    }
}
