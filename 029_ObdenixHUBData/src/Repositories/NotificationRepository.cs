using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using System.Text;

namespace Obdenix.HUB.Data.Repositories;

public class NotificationRepository(
	ObdenixHubDataBaseContext context) : Repository<object>(context)
{
	#region PRIVATE FIELDS

	/// <summary>
	/// The connection string is read once from the context so the raw SQL in GetNotificationsAsync
	/// reaches the same database.
	/// </summary>
	private readonly string _connectionString = context.Database.GetDbConnection()
		.ConnectionString;

	#endregion

	#region PUBLIC METHODS

	/// <summary>
	/// get the notification with the specified id
 	/// </summary>
	/// <param name="notificationId">Id of the notification</param>
	public Task<Notification> GetNotificationAsync(int notificationId) =>
		Context.Notifications.FirstOrDefaultAsync(p => p.NotificationId == notificationId);

	/// <summary>
	/// Save the given notification
	/// </summary>
	/// <param name="notification">The notification to save</param>
	public Task SaveNotificationAsync(Notification notification)
	{
		// An id of zero or less marks a new row that gets inserted; any positive id is attached
		// and updated as a whole entity.
		if (notification.NotificationId <= 0)
		{
			Context.Notifications.Add(notification);
		}
		else
		{
			Context.Notifications.Update(notification);
		}

		return Context.SaveChangesAsync();
	}

	/// <summary>
	/// Solves all unsolved notifications.
	/// </summary>
	/// <param name="userGroupId">The user group id</param>
	public async Task SolveAllNotificationsAsync(int userGroupId)
	{
		// Only rows that are unsolved, not deleted and in the group are loaded, so solving twice
		// changes nothing the second time.
		var notifications = await Context.Notifications
			.Where(p => !p.Solved && !p.IsDeleted && p.UserGroupId == userGroupId)
			.ToListAsync();
		foreach (var notification in notifications)
		{
			notification.Solved = true;
		}

		await Context.SaveChangesAsync();
	}

	/// <summary>
	/// Deletes all notifications.
	/// </summary>
	/// <param name="userGroupId">The user group id</param>
	/// <param name="solved">The solved property of the notifications </param>
	// Solved == true will delete all solved notification
	// Solved == false will delete all unsolved notification
	public async Task DeleteAllNotificationsAsync(int userGroupId, bool solved)
	{
		// Deletion is soft: rows only get IsDeleted set and stay in the table.
		var notifications = await Context.Notifications
			.Where(p => p.Solved == solved && !p.IsDeleted && p.UserGroupId == userGroupId)
			.ToListAsync();
		foreach (var notification in notifications)
		{
			notification.IsDeleted = true;
		}

		await Context.SaveChangesAsync();
	}

	/// <summary>
	/// Generate entities for email notifications
	/// </summary>
	/// <param name="notificationId">Id of the notification</param>
	public async Task GenerateEmailNotifications(int notificationId)
	{
		// Throws a NullReferenceException on the next statement if no notification has this id.
		var notification = await Context.Notifications
			.FirstOrDefaultAsync(p => p.NotificationId == notificationId).ConfigureAwait(false);

		// The group's settings are all loaded first and filtered on IsEnabled in memory, not in
		// SQL.
		var emailNotificationSettings = (await Context.EmailNotificationSettings
			.Where(p => p.UserGroupId == notification.UserGroupId).ToListAsync()
			.ConfigureAwait(false)).Where(p => p.IsEnabled);

		// One EmailNotification is added per enabled setting; calling this again for the same
		// notification adds duplicates.
		foreach (var emailNotificationSetting in emailNotificationSettings)
		{
			var emailNotification = new EmailNotification
			{
				EmailNotificationSettingId = emailNotificationSetting.EmailNotificationSettingId,
				NotificationId = notification.NotificationId
			};

			Context.EmailNotifications.Add(emailNotification);
		}

		await Context.SaveChangesAsync();
	}

	/// <summary>
	/// Get a list of notifcations
	/// </summary>
	/// <param name="userGroupId">User group id</param>
	/// <param name="pageSize">Size of the page</param>
	/// <param name="pageIndex">Index of the page</param>
	public async Task<Tuple<List<Notification>, int>> GetNotificationsAsync(int userGroupId, int pageSize,
		int pageIndex)
	{
		#region Query All Notifications

		// A separate SqlConnection is opened outside the EF context, so these reads take no part
		// in any pending context changes or transaction.
		await using var conn = new SqlConnection(_connectionString);
		await conn.OpenAsync();

		var sb = new StringBuilder();

		sb.AppendLine("DECLARE @pageIndex int = @pageIndexValue, @pageSize int = @pageSizeValue");
		sb.AppendLine("DECLARE @PageLowerBound int, @PageUpperBound int");
		// A null or zero page size falls back to 10, so a zero from the caller still returns a
		// page instead of nothing.
		sb.AppendLine("IF ISNULL(@pageSize, 0) = 0 SET @pageSize = 10");
		// Page bounds are 1-based and inclusive, matching the IDENTITY(1,1) row numbers in #Temp;
		// pageIndex 2 with pageSize 10 gives rows 21 to 30.
		sb.AppendLine("SET @PageLowerBound = @pageSize * @pageIndex + 1");
		sb.AppendLine("SET @PageUpperBound = @pageSize - 1 + @PageLowerBound");
		// The temp table numbers the filtered ids in insert order; the ORDER BY on the INSERT
		// makes ID 1 the newest notification.
		sb.AppendLine("CREATE TABLE #Temp(ID INT IDENTITY(1,1) PRIMARY KEY, EntityID INT)");
		sb.AppendLine("INSERT INTO #Temp (EntityID) SELECT NotificationID FROM [dbo].[Notifications] WHERE UserGroupID = @userGroupId");
		sb.AppendLine(
			" AND Solved = 0 AND IsDeleted = 0 ");
		sb.AppendLine(" order by NotificationID desc ");
		// NOLOCK reads can include uncommitted rows, so a page and the total count may not agree
		// exactly.
		sb.AppendLine("SELECT l.* FROM #Temp t (NOLOCK)");
		sb.AppendLine("INNER JOIN [dbo].[Notifications] l (NOLOCK) ON(t.EntityID = l.NotificationID)");
		// The filter is applied again on the join, so a row solved or deleted after #Temp was
		// filled drops out of the page rather than being shown stale.
		sb.AppendLine(
			"WHERE t.ID BETWEEN @PageLowerBound AND @PageUpperBound AND l.UserGroupID = @userGroupId");
		sb.AppendLine(" AND l.Solved = 0 AND l.IsDeleted = 0 ");
		sb.AppendLine("ORDER BY t.ID");
		// The drop is wrapped in TRY/CATCH so a failed drop never hides the result set; the temp
		// table also ends with the session.
		sb.AppendLine("BEGIN TRY DROP TABLE #Temp END TRY BEGIN CATCH  END CATCH");

		var rawSql = sb.ToString();
		await using var cmd = new SqlCommand(rawSql, conn);

        // All values go in as typed parameters; the SQL text itself is fixed and carries no caller
        // input.
        cmd.Parameters.Add("@userGroupId", SqlDbType.Int).Value = userGroupId;
        cmd.Parameters.Add("@pageIndexValue", SqlDbType.Int).Value = pageIndex;
        cmd.Parameters.Add("@pageSizeValue", SqlDbType.Int).Value = pageSize;

        await using var reader = await cmd.ExecuteReaderAsync();
		var datatable = new DataTable();
		datatable.Load(reader);

		#endregion

		#region Get total records count

		// Get total records count
		rawSql =
			$"{"SELECT COUNT(1) FROM [dbo].[Notifications] WHERE UserGroupID = @userGroupId"}{" AND Solved = 0 AND IsDeleted = 0"}";
		await using var cmd1 = new SqlCommand(rawSql, conn);

        cmd1.Parameters.Add("@userGroupId", SqlDbType.Int).Value = userGroupId;
        var count = await cmd1.ExecuteScalarAsync();

		#endregion

		//Convert to view objects

		var notifications = DataTableHelper.ConvertDataTable<Notification>(datatable);
		// ExecuteScalar returns an object; Convert.ToInt32 turns it into the int count, and a null
		// result becomes 0.
		return new Tuple<List<Notification>, int>(notifications, Convert.ToInt32(count));
	}

	/// <summary>
	/// Get the five most recent solved notifications of a user group
	/// </summary>
	/// <param name="userGroupId">User group id</param>
	public Task<List<Notification>> GetSolvedNotificationsAsync(int userGroupId) =>
		Context.Notifications.Where(p => p.Solved && p.UserGroupId == userGroupId && !p.IsDeleted)
			.OrderByDescending(p => p.CreateTime)
			.Take(5).ToListAsync();

	/// <summary>
	/// Get all of the email notifications with the specified notification id
	/// </summary>
	/// <param name="notificationId">Id of the notification</param>
	public Task<List<EmailNotification>> GetEmailNotificationsAsync(int notificationId) =>
		Context.EmailNotifications.Include(p => p.Notification).Where(p => p.NotificationId == notificationId)
			.ToListAsync();

	#endregion
}
