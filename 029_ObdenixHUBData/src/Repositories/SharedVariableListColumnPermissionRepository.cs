/*
 * Exposes SharedVariableListColumnPermissions entities through the generic Repository base; it
 * adds no members of its own.
 */
#nullable enable
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
	public class SharedVariableListColumnPermissionRepository : Repository<SharedVariableListColumnPermissions>
	{
		public SharedVariableListColumnPermissionRepository(ObdenixHubDataBaseContext context) : base(context)
		{

		}
	}
}
