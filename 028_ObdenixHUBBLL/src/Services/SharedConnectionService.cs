/*
 * Application service that lists, saves and deletes shared connections and lists their types,
 * always scoped to the signed-in user from IAuthSessionService except the group-key lookup, which
 * takes its key as a parameter. Each method reads or writes through the SharedConnectionRepository
 * on IObdenixHUBDatabase and maps the entities to response DTOs. Connection properties are kept
 * Base64-encoded in storage: saving encodes them, the per-user list passes them through
 * CryptoHelper.GetTextFromBase64, and the group-key list returns the stored text unchanged. Every
 * method catches any exception, logs it with Serilog and returns a ResponseResult carrying a
 * localized failure message instead of throwing.
 */
using Microsoft.AspNetCore.Http;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedConnections;
using Obdenix.HUB.BLL.DTO.Response.SharedConnections;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services;

public class SharedConnectionService : ISharedConnectionService
{
    /// <summary>
    /// Data access entry point; shared repositories and the Users store are reached through it.
    /// </summary>
    private readonly IObdenixHUBDatabase _obdenixDatabase;
    /// <summary>
    /// Source of the current UserID, which scopes every per-user query and becomes the owner of new
    /// connections.
    /// </summary>
    private readonly IAuthSessionService _session;

    public SharedConnectionService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService session)
	{
        _obdenixDatabase = obdenixDatabase;
        _session = session;
    }

    /// <summary>
    /// Get all shared connections
    /// </summary>
    public async Task<ResponseResult> GetSharedConnectionsAsync()
    {
        try
        {
            // Each entity's SharedConnectionType and UserGroupSharedConnections are dereferenced
            // below, so a null navigation there throws and ends in the generic list-failure
            // message.
            var connections = await _obdenixDatabase.SharedConnectionRepository.GetUserSharedConnectionsAsync(_session.UserID);
            var result = new List<SharedConnectionResponse>();

            foreach (var connection in connections)
            {
                var connectionItem = new SharedConnectionResponse
                {
                    SharedConnectionID = connection.SharedConnectionId,
                    OwnerUserID = connection.OwnerUserId,
                    Name = connection.Name,
                    SharedConnectionTypeName = connection.SharedConnectionType.TypeName,
                    SharedConnectionTypeID = connection.SharedConnectionTypeId,
                    PropertiesJSON = CryptoHelper.GetTextFromBase64(connection.PropertiesJson)
                };

                var groups = connection.UserGroupSharedConnections.Select(p => p.UserGroup).ToList();
                // Group names are joined for display, e.g. groups "Sales" and "Ops" give "Sales,
                // Ops"; a connection with no groups gets an empty string.
                connectionItem.UserGroupsCommaString = string.Join(", ", groups.Select(p => p.Name));

                result.Add(connectionItem);
            }

            return new ResponseResult<List<SharedConnectionResponse>>(data: result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(ResourcesHelper.GetValue("_General_GettingSharedConnectionsListIsFailed"));
        }
    }

    /// <summary>
    /// Delete a shared connection
    /// </summary>
    public async Task<ResponseResult> DeleteConnection(SharedConnectionBaseRequest getParam)
    {
        try
        {
            // A null SharedConnectionID makes .Value throw, which lands in the catch and returns
            // the deletion-failed message rather than the not-found one.
            var exConnection = await _obdenixDatabase.SharedConnectionRepository.GetUserSharedConnectionAsync(getParam.SharedConnectionID.Value, _session.UserID);
            var result = false;

            if (exConnection != null)
            {
                // The result reports the repository's own success flag, so the response can carry
                // false without being an error.
                result = await _obdenixDatabase.SharedConnectionRepository.DeleteConnection(exConnection.SharedConnectionId, _session.UserID);
            }
            else
            {
                return new ResponseResult(error: ResourcesHelper.GetValue("SharedConnectionControllerHandler_TheConnectionCouldNotBeFound"));
            }

            return new ResponseResult<bool>(data: result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(error: ResourcesHelper.GetValue("SharedConnectionControllerHandler_DeletingSharedConnectionIsFailed"));
        }
    }

    /// <summary>
    /// Save details of a shared connection
    /// </summary>
    public async Task<ResponseResult> SaveSharedConnectionAsync(SharedConnectionSaveRequest sharedConnectionSaveParams)
    {
        try
        {
            // Validation runs before any database access, so a rejected request touches nothing.
            if (string.IsNullOrEmpty(sharedConnectionSaveParams.Name))
            {
                return new ResponseResult(error: ResourcesHelper.GetValue("_General_TheNameIsRequired"));
            }

            if (!sharedConnectionSaveParams.SharedConnectionTypeID.HasValue)
            {
                return new ResponseResult(error: ResourcesHelper.GetValue("SharedConnectionControllerHandler_TheTypeIsRequired"));
            }

            // A fresh entity is the insert case; it is replaced by the stored one when an ID is
            // supplied.
            var sharedConnection = new SharedConnection();
            if (sharedConnectionSaveParams.SharedConnectionID.HasValue)
            {
                // The lookup is keyed by both connection ID and current user, so an ID the user
                // cannot reach is answered with 404 instead of being overwritten.
                sharedConnection = await _obdenixDatabase.SharedConnectionRepository.GetUserSharedConnectionAsync(sharedConnectionSaveParams.SharedConnectionID.Value, _session.UserID);

                if (sharedConnection == null)
                    return new ResponseResult(error: "The requested shared connection was not found.", statusCode: StatusCodes.Status404NotFound);
            }
            else
            {
                // Only new connections get an Identifier and owner; on update both keep their
                // stored values.
                sharedConnection.Identifier = IdentifierHelper.GenerateID();
                sharedConnection.OwnerUserId = _session.UserID;
            }

            sharedConnection.Name = sharedConnectionSaveParams.Name;
            // Safe to take .Value here because the missing-type case returned earlier.
            sharedConnection.SharedConnectionTypeId = sharedConnectionSaveParams.SharedConnectionTypeID.Value;
            // Stored as Base64 of the UTF-8 bytes, so non-ASCII characters in the JSON are kept
            // intact. For example, "{}" is saved as "e30=". A null
            // PropertiesJSON throws here and ends in the generic save-error message.
            sharedConnection.PropertiesJson = Convert.ToBase64String(Encoding.UTF8.GetBytes(sharedConnectionSaveParams.PropertiesJSON));
   
            // SharedConnectionId is read after this save, so for a new connection the group link
            // depends on the repository filling in the generated key.
            await _obdenixDatabase.SharedConnectionRepository.SaveSharedConnectionAsync(sharedConnection);
            // The connection is linked to the caller's user group on every save, for both inserts
            // and updates.
            var userGroupID = await _obdenixDatabase.Users.GetUserGroupIDAsync(_session.UserID);
            await _obdenixDatabase.SharedConnectionRepository.SaveSharedConnectionUserGroupAsync(sharedConnection.SharedConnectionId, userGroupID);

            // Success is reported as true once all three database calls complete without throwing.
            var result = true;

            return new ResponseResult<bool>(data: result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(error: ResourcesHelper.GetValue("SharedConnectionControllerHandler_ThereWasAnErrorOnSavingSharedConnection"));
        }
    }

    /// <summary>
    /// Get all supported types of shared connection
    /// </summary>
    public async Task<ResponseResult> SharedConnectionTypesAsync()
    {
        try
        {
            // Each type entity maps one-to-one to an ID/name pair; an empty type table yields an
            // empty list.
            var result = (await _obdenixDatabase.SharedConnectionRepository.GetSharedConnectionTypesAsync()).Select(p =>
            {
                return new SharedConnectionTypeResponse
                {
                    SharedConnectionTypeID = p.SharedConnectionTypeId,
                    TypeName = p.TypeName
                };
            }).ToList();

            return new ResponseResult<List<SharedConnectionTypeResponse>>(data: result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(error: ResourcesHelper.GetValue("SharedConnectionControllerHandler_GettingSharedConnectionTypesIsFailed"));
        }
    }

    /// <summary>
    /// Get all shared connections by user group
    /// </summary>
    public async Task<ResponseResult> GetSharedConnectionsByUserGroupKeyAsync(string userGroupKey)
    {
        try
        {
            // This overload is keyed by group key, not by the session user, so the results do not
            // depend on who is signed in.
            var connections = await _obdenixDatabase.SharedConnectionRepository.GetUserSharedConnectionsAsync(userGroupKey);
            var result = new List<ConnectionManagerResponse>();
            
            foreach (var connection in connections)
            {
                var connectionItem = new ConnectionManagerResponse
                {
                    Name = connection.Name,
                    Id = connection.Identifier,
                    SharedConnectionTypeName = connection.SharedConnectionType.TypeName,
                    SharedConnectionTypeID = connection.SharedConnectionTypeId,
                    PropertiesJSONBase64 = connection.PropertiesJson
                };

                result.Add(connectionItem);
            }

            return new ResponseResult<List<ConnectionManagerResponse>>(data: result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            // Shares the same failure message as the per-user list, so callers cannot tell the two
            // lookups' failures apart.
            return new ResponseResult(ResourcesHelper.GetValue("_General_GettingSharedConnectionsListIsFailed"));
        }
    }
}
