/*
 * Reads and writes per-user preference strings in the context's UserPreferences set, laying stored
 * rows over a fixed table of defaults and converting the chosen string to the caller's type on
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Data.Models;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories;

public class UserPreferenceRepository : Repository<object>
{
    public UserPreferenceRepository(ObdenixHubDataBaseContext context)  : base(context)
    {
    }

    /// <summary>
    /// Fallbacks used when a user has no stored row; for example, with no row,
    /// ObdenixBoxesOverviewListType read as int gives 3.
    /// </summary>
    private static readonly Dictionary<string, string> _defaultValues = new()
    {
        { "ObdenixBoxesOverviewListType", "3" },
        { "WebRuntimesOverviewState", "{}" },
        { "WebRuntimeDevicesSort", "{}" }
    };

    public async Task<T> GetUserPreferenceAsync<T>(int userId, string name)
    {
        // Copied on each call so that a user's rows never change the shared defaults.
        var userPreferences = new Dictionary<string, string>(_defaultValues);
        foreach (var userPreference in await this.Context.UserPreferences.Where(p => p.UserId == userId).ToListAsync())
        {
            if (userPreferences.ContainsKey(userPreference.Name))
            {
                userPreferences[userPreference.Name] = userPreference.Value;
            }
            else
            {
                userPreferences.Add(userPreference.Name, userPreference.Value);
            }
        }

        // This lookup is case-sensitive and throws KeyNotFoundException when the name is neither a
        // default nor stored for the user.
        var userPreferenceValue = userPreferences[name];
        return (T)Convert.ChangeType(userPreferenceValue, typeof(T));
    }

    public async Task SaveUserPreferenceAsync(int userId, string name, object value)
    {
        // Names match here ignoring case, unlike the read path, and the value is stored as its
        // ToString text.
        var preference = await this.Context.UserPreferences.FirstOrDefaultAsync(p => p.UserId == userId && p.Name.ToLower() == name.ToLower());

        if (preference is not null)
        {
            preference.Value = value.ToString();
            await this.Context.SaveChangesAsync();
            return;
        }

        preference = new();
        preference.UserId = userId;
        preference.Name = name;
        preference.Value = value.ToString();
        this.Context.UserPreferences.Add(preference);
        await this.Context.SaveChangesAsync();
    }
}
