using Obdenix.HUB.BLL.DTO.Response.UserGroups;

namespace Obdenix.HUB.BLL.DTO.Response.Security
{
    /// <summary>
    /// DTO security User AD response information the current user.
    /// </summary>
    /// <remarks>
    /// Created: 16/10/2019
    /// </remarks>
    public class SecurityResponse
    {
        /// <summary>
        /// List of AccessRights Key.
        /// </summary>
        public List<string> AccessRights { get; set; }

        /// <summary>
        /// Current loggedin user.
        /// </summary>
        public bool IsLoggedIn { get; set; }

        /// <summary>
        /// Current loggedin user is Admin.
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Current loggedin user has admin or special rights access.
        /// </summary>
        public bool IsUsersRightAccess { get; set; }

        /// <summary>
        /// Current loggedin user is limited to box rights.
        /// </summary>
        public bool AllowOnlyBoxScreenshot { get; set; }

        /// <summary>
        /// Current user's grouping. If not in a group this is null.
        /// </summary>
        public int? UserGroupID { get; set; }

        /// <summary>
        /// Current loggedin user id.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// Current user's group key. If not in a group this is null.
        /// </summary>
        public string UserGroupKey { get; set; }

        /// <summary>
        /// System administrators as configured.
        /// </summary>
        public List<string> AdminUsers { get; set; }

        /// <summary>
        /// User groups the current user belongs to.
        /// </summary>
        public List<UserGroupResponse> UserGroups { get; set; }

        /// <summary>
        /// If no users are in the system, then this is true and the first person logging in gets special rights because of
        /// this state. Once a user is added this field should revert to false.
        /// </summary>
        public bool IsVeryFirstHUBUserState { get; set; }

        /// <summary>
        /// If this instance is a test-HUB.
        /// </summary>
        public bool IsTestHub { get; set; }

        /// <summary>
        /// Last time the test-HUB has been synchronized.
        /// </summary>
        public DateTime? LastTestSyncDate { get; set; }

        /// <summary>
        /// Last sync had one or more errors.
        /// </summary>
        public bool LastTestSyncHadError { get; set; }

        /// <summary>
        /// Indicates whether the HUB test/productive switch is enabled and the administrator can change the HUB type.
        /// </summary>
        public bool TestSwitchEnabled { get; set; }
    }
}
