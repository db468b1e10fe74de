/*
 * Exposes SharedVariableListPermissions entities through the generic Repository base, with no
 * members of its own.
 */
#nullable enable
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
	public class SharedVariableListPermissionRepository : Repository<SharedVariableListPermissions>
	{
		public SharedVariableListPermissionRepository(ObdenixHubDataBaseContext context) : base(context)
		{

		}
	}
}
