using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public class PushNotificationSubscriptionsRepository(
	ObdenixHubDataBaseContext context) : Repository<PushNotificationSubscription>(context)
{
	#region PUBLIC METHODS

	/// <summary>
	/// Get a PushNotificationSubscription with specified PushNotificationSubscription id
	/// </summary>
	/// <param name="pushNotificationSubscriptionId">Id of the PushNotificationSubscription</param>
	public Task<PushNotificationSubscription> GetPushNotificationSubscriptionAsync(int pushNotificationSubscriptionId)
		=>
			Context.PushNotificationSubscriptions.FirstOrDefaultAsync(p =>
				p.PushNotificationSubscriptionID == pushNotificationSubscriptionId);

	/// <summary>
	/// Get a PushNotificationSubscription with specified Endpoint
	/// </summary>
	/// <param name="pushNotificationSubscriptionEndpoint">Endpoint of the PushNotificationSubscription</param>
	public Task<PushNotificationSubscription> GetPushNotificationSubscriptionByEndpointAsync(
		string pushNotificationSubscriptionEndpoint) =>
		Context.PushNotificationSubscriptions.FirstOrDefaultAsync(p =>
			p.Endpoint.Equals(pushNotificationSubscriptionEndpoint));


	/// <summary>
	/// Save the given PushNotificationSubscription
	/// </summary>
	/// <param name="pushNotificationSubscription">The PushNotificationSubscription to save</param>
	public Task SavePushNotificationSubscriptionAsync(PushNotificationSubscription pushNotificationSubscription)
	{
		// Same insert-or-update rule as notifications: an id of zero or less means a new
		// subscription.
		if (pushNotificationSubscription.PushNotificationSubscriptionID <= 0)
		{
			Context.PushNotificationSubscriptions.Add(pushNotificationSubscription);
		}
		else
		{
			Context.PushNotificationSubscriptions.Update(pushNotificationSubscription);
		}

		return Context.SaveChangesAsync();
	}


	/// <summary>
	/// Get a list of PushNotificationSubscription with specified UserGroupId
	/// </summary>
	/// <param name="userGroupId">User group id</param>
	public Task<List<PushNotificationSubscription>> GetPushNotificationSubscriptionsAsync(
		int userGroupId) =>
		Context.PushNotificationSubscriptions
			.Where(p => p.UserGroupId == userGroupId).ToListAsync();

	/// <summary>
	/// Remove a PushNotificationSubscription with specified PushNotificationSubscription id
	/// </summary>
	/// <param name="pushNotificationSubscriptionId">Id of the PushNotificationSubscription</param>
	public async Task RemovePushNotificationSubscriptionAsync(int pushNotificationSubscriptionId)
	{
		// A missing id is ignored, so removing the same subscription twice does not throw.
		var subscription = await Context.PushNotificationSubscriptions.FirstOrDefaultAsync(p =>
			p.PushNotificationSubscriptionID == pushNotificationSubscriptionId);
		if (subscription is not null)
		{
			Context.PushNotificationSubscriptions.Remove(subscription);
			await Context.SaveChangesAsync();
		}
	}

	/// <summary>
	/// Set failed date of a PushNotificationSubscription with specified PushNotificationSubscription id
	/// </summary>
	/// <param name="pushNotificationSubscriptionId">Id of the PushNotificationSubscription</param>
	public async Task SetFailedDateAsync(
		int pushNotificationSubscriptionId)
	{
		// The failure time is stored in UTC and overwritten on each failure, so only the latest
		// one is kept.
		var subscription =
			await Context.PushNotificationSubscriptions.FirstOrDefaultAsync(p =>
				p.PushNotificationSubscriptionID == pushNotificationSubscriptionId);
		if (subscription is not null)
		{
			// Only this property is changed on the tracked entity, so SaveChanges writes just this
			// column.
			subscription.Failed = DateTime.UtcNow;
			await Context.SaveChangesAsync();
		}
	}

	#endregion
}
