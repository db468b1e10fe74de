/*
 * Shapes the box list for the client. BoxListResponse holds the groups, and each group holds
 * BoxListItemResponse rows. Each row describes one box: its connection, runtime version and
 * branch, state, update progress, screenshot, group and role. A ResponseKey string travels
 * alongside the groups.
 */
using System.Collections.Generic;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxListItemResponse
    {
        public BoxListItemResponse()
        {

        }

        public int      BoxID               { get; set; }
        public string   Name                { get; set; }
        public string   Username            { get; set; }
        public string   IPAddress           { get; set; }
        public string   RuntimeVersion      { get; set; }
        public string   State               { get; set; }
        public string   StateMessage        { get; set; }
        public bool     IsBoxUpdatingInProcess     { get; set; }
        public bool     IsDownloadingUpdateFile    { get; set; }
        public string   AvailableVersionToUpdate   { get; set; }
        public string   RuntimeBranch       { get; set; }
        public string   AvailableBranch     { get; set; }
        /// <summary>
        /// The screenshot is carried as Base64 text instead of raw bytes, so it fits in a text
        /// payload.
        /// </summary>
        public string   ScreenshotBase64    { get; set; }
        public int      BoxGroupID          { get; set; }
        public string   BoxGroupName        { get; set; }
        /// <summary>
        /// Role is a whole BoxRoleResponse, so the full set of permission flags travels with each
        /// row.
        /// </summary>
        public BoxRoleResponse Role         { get; set; }
        public bool IsHubAuthTrusted { get; set;}
    }

    public class BoxListResponse
    {
        public BoxListResponse()
        {

        }

        public List<BoxGroupResponse> Groups { get; set; }

        public string ResponseKey { get; set; }
    }
}
