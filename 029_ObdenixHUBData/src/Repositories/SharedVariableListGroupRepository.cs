/*
 * Exposes SharedVariableListGroup entities through the generic Repository base, with no members of
 * its own.
 */
#nullable enable
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
	public class SharedVariableListGroupRepository : Repository<SharedVariableListGroup>
	{
		public SharedVariableListGroupRepository(ObdenixHubDataBaseContext context) : base(context)
		{

		}
	}
}
