/*
 * Gives Setting entities the shared Repository operations unchanged, adding no members of its own.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class SettingRepository(
	ObdenixHubDataBaseContext context) : Repository<Setting>(context)
{
}
