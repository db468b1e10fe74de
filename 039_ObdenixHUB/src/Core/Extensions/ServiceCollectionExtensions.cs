/*
 * Registers JWT bearer authentication and the OpenAPI document for the Hub. AddJwtAuthentication
 * reads token lifetimes, issuer and audience from the database Settings table. It then loads or
 * creates three random secrets in the EncryptionKeys table: the user token signing key, plus a key
 * and an IV that it puts into CryptoHelper's static properties. One signing key feeds both the
 * JwtOptions used to issue tokens and the validation parameters, so the database context must be
 * reachable when the method runs. AddSwagger keeps only the external API paths and declares a
 * bearer scheme.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using NSwag;
using NSwag.Generation.Processors.Security;

namespace Obdenix.HUB.Core.Extensions;

/// <summary>
/// Extension methods to register the Hub's own services into the DI container.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// KeyType values of the EncryptionKeys rows; GetOrCreateEncryptionKey maps each one to its key
    /// size, and any other value is rejected.
    /// </summary>
    private const string KeyTypeUserJwtPrivateKey = "UserJwtPrivateKey";
    private const string KeyTypeBoxKeysEncryptionKey = "BoxKeysEncryptionKey";
    private const string KeyTypeBoxKeysEncryptionIv = "BoxKeysEncryptionIv";

    public static void AddJwtAuthentication(this IServiceCollection services, IConfiguration configuration, ObdenixHubDataBaseContext dbContext = null)
    {
        // All four values come from the Settings table, not from the configuration; a missing or
        // blank one stops startup, and a non-numeric lifetime makes Convert.ToInt32 throw
        // FormatException.
        JwtOptions jwtOptions = new()
        {
            UserAccessTokenExpirationMinutes = Convert.ToInt32(ReadRequiredSetting(dbContext, "UserAccessTokenExpirationMinutes")),
            BoxAccessTokenExpirationMinutes = Convert.ToInt32(ReadRequiredSetting(dbContext, "BoxAccessTokenExpirationMinutes")),
            Issuer = ReadRequiredSetting(dbContext, "JwtIssuer"),
            Audience = ReadRequiredSetting(dbContext, "JwtAudience")
        };

        // The key may be created and saved here. CryptoHelper's two properties are static, so the
        // box key and IV set here are shared by every caller for the whole process.
        string userJwtPrivateKey = GetOrCreateEncryptionKey(jwtOptions, KeyTypeUserJwtPrivateKey, dbContext);
        CryptoHelper.BoxKeysEncryptionKey = GetOrCreateEncryptionKey(jwtOptions, KeyTypeBoxKeysEncryptionKey, dbContext);
        CryptoHelper.BoxKeysEncryptionIv = GetOrCreateEncryptionKey(jwtOptions, KeyTypeBoxKeysEncryptionIv, dbContext);

        // The bytes are the ASCII characters of the Base64 text, not the decoded bytes: 32 random
        // bytes give 44 Base64 characters, so the HMAC key is 44 bytes long.
        SymmetricSecurityKey signingKey = new(Encoding.ASCII.GetBytes(userJwtPrivateKey));

        // Token issuing code reads these options, so tokens are signed with the same key, issuer
        // and audience that the validation below checks.
        _ = services.Configure<JwtOptions>(options =>
        {
            options.Issuer = jwtOptions.Issuer;
            options.Audience = jwtOptions.Audience;
            options.UserAccessTokenExpirationMinutes = jwtOptions.UserAccessTokenExpirationMinutes;
            options.BoxAccessTokenExpirationMinutes = jwtOptions.BoxAccessTokenExpirationMinutes;
            options.SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256);
        });

        // With a zero ClockSkew a token is rejected the moment its exp time passes, instead of the
        // library's default five minutes of tolerance; tokens without exp are rejected outright.
        TokenValidationParameters tokenValidationParameters = new()
        {
            ValidateIssuer = true,
            ValidIssuer = jwtOptions.Issuer,

            ValidateAudience = true,
            ValidAudience = jwtOptions.Audience,

            ValidateIssuerSigningKey = true,
            IssuerSigningKey = signingKey,

            RequireExpirationTime = true,

            ValidateLifetime = true,
            ClockSkew = TimeSpan.Zero
        };

        _ = services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(configureOptions =>
        {
            configureOptions.ClaimsIssuer = jwtOptions.Issuer;
            configureOptions.TokenValidationParameters = tokenValidationParameters;
            // SaveToken keeps the raw token in the authentication properties, so request code can
            // get it back with GetTokenAsync.
            configureOptions.SaveToken = true;
            configureOptions.Events = new JwtBearerEvents
            {
                OnTokenValidated = context =>
                {
                    // A signature-valid token still fails unless its UserId claim parses to a
                    // positive int: "42" passes, while "0", "-3", "abc" or a missing claim fail.
                    string userId = context.Principal?.Claims.FirstOrDefault(x => x.Type == "UserId")?.Value;
                    if (userId is null || !int.TryParse(userId, out int intUserId) || intUserId < 1)
                    {
                        context.Fail("Forbidden!");
                        return Task.CompletedTask;
                    }

                    return Task.CompletedTask;
                },
                OnForbidden = context =>
                {
                    // Raised when an authenticated caller is refused by authorization (a 403); it
                    // only logs the path.
                    Log.Warning($"Forbidden attempt to access {context.Request.Path}");
                    return Task.CompletedTask;
                }
            };
        });
    }

    public static void AddSwagger(this IServiceCollection services)
    {
        _ = services.AddOpenApiDocument(config =>
        {
            config.Title = "Obdenix hub external API";
            config.Version = "v1";
            config.PostProcess = document =>
            {
                // Why not use settings.OperationNameGenerator = new CustomOperationNameGenerator(); or Controller specific name?
                // It works better to remove these ApiDescriptions complete to prevent swagger hub (nswag) to give same name with external api
                IDictionary<string, OpenApiPathItem> paths = document.Paths;
                // Keeps only routes under /api/external: "/api/external/boxes" stays and
                // "/api/users" is dropped. They are copied out first because the loop below
                // refills the same dictionary that is being cleared.
                Dictionary<string, OpenApiPathItem> dictionary = paths.Where(p => p.Key.StartsWith("/api/external")).ToDictionary(p => p.Key, p => p.Value);
                document.Paths.Clear();
                foreach (KeyValuePair<string, OpenApiPathItem> path in dictionary)
                {
                    document.Paths.Add(path);
                }
            };

            _ = config.AddSecurity("Bearer", Enumerable.Empty<string>(), new OpenApiSecurityScheme()
            {
                Type = OpenApiSecuritySchemeType.Http,
                Scheme = "bearer",
                BearerFormat = "JWT",
                In = OpenApiSecurityApiKeyLocation.Header,
                Name = "Authorization",
                Description = "Type 'Bearer {your_token}' to authenticate.",
            });

            // Adds the "Bearer" security requirement to the operations in the document, so the UI
            // sends the entered token with calls.
            config.OperationProcessors.Add(new AspNetCoreOperationSecurityScopeProcessor("Bearer"));
        });
    }

    /// <summary>
    /// Reads a setting the Hub cannot start without from the settings table.
    /// </summary>
    private static string ReadRequiredSetting(ObdenixHubDataBaseContext dbContext, string settingName)
    {
        Setting setting;
        try
        {
            // Any exception from the query is wrapped in an InvalidOperationException that keeps
            // the original as its inner exception.
            setting = dbContext.Settings.FirstOrDefault(x => x.SettingName == settingName);
        }
        catch (Exception dependencyException)
        {
            throw new InvalidOperationException("The Hub could not read the setting '" + settingName + "' from its database. Check that the database is reachable and that the connection string in appsettings.json is correct.", dependencyException);
        }

        // A value made only of whitespace counts as missing, the same as an absent row.
        if (setting is null || string.IsNullOrWhiteSpace(setting.SettingValue))
        {
            throw new InvalidOperationException("The setting '" + settingName + "' is missing from the Hub database. The installation is incomplete - run the Hub setup again to repair it.");
        }

        return setting.SettingValue;
    }

    /// <summary>
    /// Returns the stored key unchanged if a row of this type exists. Otherwise it creates a random
    /// key, stores it as Base64 and saves it at once. The jwtOptions argument plays no part in the
    /// result.
    /// </summary>
    private static string GetOrCreateEncryptionKey(JwtOptions jwtOptions, string appType, ObdenixHubDataBaseContext dbContext = null)
    {
        EncryptionKey encryptionKey;
        try
        {
            encryptionKey = dbContext.EncryptionKeys.FirstOrDefault(j => j.KeyType == appType);
        }
        catch (Exception dependencyException)
        {
            throw new InvalidOperationException("The Hub could not read its encryption key '" + appType + "' from the database. Check that the database is reachable and that the connection string in appsettings.json is correct.", dependencyException);
        }
        if (encryptionKey != null)
        {
            return encryptionKey.Key;
        }

        using RandomNumberGenerator rng = RandomNumberGenerator.Create();

        // Sizes per type: the two 32-byte keys become 44 Base64 characters and the 16-byte IV
        // becomes 24. An unknown type throws before anything is written.
        byte[] key = appType switch
        {
            KeyTypeUserJwtPrivateKey => new byte[32],    // 256 bit/32 byte
            KeyTypeBoxKeysEncryptionKey => new byte[32], // 256 bit/32 byte
            KeyTypeBoxKeysEncryptionIv => new byte[16],  // 128 bit/16 byte
            _ => throw new ArgumentOutOfRangeException(nameof(appType), appType, null),
        };

        rng.GetBytes(key);
        string newKeyString = Convert.ToBase64String(key);

        EncryptionKey newEncryptionKey = new()
        {
            KeyType = appType,
            Key = newKeyString,
            CreatedAt = DateTime.UtcNow
        };

        dbContext.EncryptionKeys.Add(newEncryptionKey);
        // Saved immediately so that the next start reads this key instead of generating a new one,
        // which would make tokens signed before the restart fail validation.
        _ = dbContext.SaveChanges();

        return newKeyString;
    }
}
