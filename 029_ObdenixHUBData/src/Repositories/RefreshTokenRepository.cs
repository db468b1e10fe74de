using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class RefreshTokenRepository(
	ObdenixHubDataBaseContext context) : Repository<RefreshToken>(context)
{
	#region PUBLIC METHODS

	/// <summary>
	/// If entity encryption is activated, UpdateRefreshTokenEncryption should be called once at startup so that
	/// the token are encrypted in the database.
	/// </summary>
	public void UpdateRefreshTokenEncryption()
	{
		// Every token is loaded and marked modified so the save writes each row back through the
		// context's value conversion; this is slow on large tables.
		var items = Context.RefreshTokens.ToList();
		Context.RefreshTokens.UpdateRange(items);
		Context.SaveChanges();
	}

	#endregion
}
