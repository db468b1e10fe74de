using System;

namespace Obdenix.Common.Types
{
	public partial class User
	{
		/// <summary>
		/// A user holds one role, named by RoleName or identified by RoleId.
		/// </summary>
		public bool IsInRole(string role)
		{
			return string.Equals(role, RoleName, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(role, RoleId, StringComparison.OrdinalIgnoreCase);
		}
	}
}
