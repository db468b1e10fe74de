/*
 * Exposes SharedVariableListColumnValidation entities through the generic Repository base, with no
 * members of its own.
 */
#nullable enable
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
	public class SharedVariableListColumnValidationRepository : Repository<SharedVariableListColumnValidation>
	{
		public SharedVariableListColumnValidationRepository(ObdenixHubDataBaseContext context) : base(context)
		{

		}
	}
}
