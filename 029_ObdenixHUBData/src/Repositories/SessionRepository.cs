/*
 * Gives Session entities the shared Repository operations unchanged, adding no members of its own.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class SessionRepository(
	ObdenixHubDataBaseContext context) : Repository<Session>(context)
{
}
