/*
 * Ties a browser cookie to a row in the database's Sessions set and exposes the signed-in user for
 * the current request. The constructor reads the cookie and loads a matching live session.
 * NewAsync creates and persists a session, ExtendAsyncAsync pushes its expiry out, and LogoutAsync
 * stamps a logout time. Each of these writes re-sends the cookie with the session's expiry, and a
 * SessionID of 0 means no session is loaded.
 */
using Microsoft.AspNetCore.Http;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// Service that manages authentication sessions.
    /// </summary>
    public class AuthSessionService : IAuthSessionService
    {
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        
        
        /// <summary>
        /// Name of the cookie that carries the session's Guid key.
        /// </summary>
        private const string SessionCookieKey = "SessionKey";

        private HttpContext Context { get; set; }
        /// <summary>
        /// Stays 0 when no valid session was found, and ExtendAsyncAsync and LogoutAsync throw in
        /// that case.
        /// </summary>
        public long SessionID { get; set; }

        private Guid SessionKey { get; set; }
        private DateTime Expires { get; set; }
        public int UserID { get; private set; }
        public string UserName { get; private set; }
        
        /// <summary>
        /// Not filled from the session row; only SetUserAndOrg assigns it, so it stays null until
        /// then.
        /// </summary>
        public int? OrganizationID { get; private set; }


        public AuthSessionService(IHttpContextAccessor context, IObdenixHUBDatabase obdenixDatabase)
        {
            Context = context.HttpContext!;
            _obdenixDatabase = obdenixDatabase;
            
            // The null-conditional reads leave sessionKey null when there is no HTTP context, so
            // the constructor returns early outside a request.
            var sessionKey = Context?.Request?.Cookies[SessionCookieKey];
            if (string.IsNullOrWhiteSpace(sessionKey))
            {
                return;
            }

            // Guid.Parse throws FormatException on a cookie value that is not a Guid.
            SessionKey = Guid.Parse(sessionKey);
            
            var now = DateTime.Now;
            // Only a row with this key, no logout time and an expiry still in the future counts;
            // the query is waited on synchronously through Result.
            var sessionData = _obdenixDatabase.Sessions
                .FirstOrDefaultAsync(p => p.SessionKey == SessionKey && !p.LogoutTime.HasValue && p.Expires > now).Result;
            if (sessionData != null)
            {
                RefreshData(sessionData);
            }
        }

        /// <summary>
        /// Copies the persisted row into the properties and leaves OrganizationID untouched.
        /// </summary>
        private void RefreshData(Session sessionData)
        {
            SessionID = sessionData.SessionId;
            SessionKey = sessionData.SessionKey;
            Expires = sessionData.Expires;
            UserID = sessionData.UserId;
            UserName = sessionData.UserName;
        }
        
        public async Task NewAsync(int userId, string userName)
        {
            SessionKey = Guid.NewGuid();
            UserID = userId;
            UserName = userName;
            
            // The row gets its own new key, and RefreshData below overwrites the key set above, so
            // the cookie carries the stored one; the lifetime is 60 minutes.
            var session = new Session
            {
                UserId = userId,
                SessionKey = Guid.NewGuid(),
                Expires = DateTime.Now.AddMinutes(60),
                UserName = userName
            };
            
            await _obdenixDatabase.Sessions.AddAsync(session);
            await _obdenixDatabase.SaveChangesAsync();
            
            // A SessionId still 0 after saving means the database assigned no id, so no cookie is
            // issued.
            if (session.SessionId == 0)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_FailedToCreateNewSession"));
            }

            RefreshData(session);
            // The cookie expiry matches the row's: a session created at 10:00 expires at 11:00.
            Context.Response.Cookies.Append(SessionCookieKey, SessionKey.ToString(), new CookieOptions()
            {
                HttpOnly = true, Secure = Context.Request.IsHttps,
                Expires = new DateTimeOffset(Expires)
            });
        }

        public async Task ExtendAsyncAsync()
        {
            if(SessionID == 0)
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_SessionCanNotBeExtendedSessionNotExist"));
            
            var sessionData = await _obdenixDatabase.Sessions.FirstOrDefaultAsync(p => p.SessionId == SessionID);

            if (sessionData == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_FailedToExtendSession"));
            }
            
            // The extension counts from now, not from the old expiry: a call at 10:30 sets 13:30
            // even if the row was due at 11:00.
            sessionData.Expires = DateTime.Now.AddHours(3);
            await _obdenixDatabase.SaveChangesAsync();
            
            RefreshData(sessionData);
            
            Context.Response.Cookies.Append(SessionCookieKey, SessionKey.ToString(), new CookieOptions()
            {
                HttpOnly = true, Secure = Context.Request.IsHttps,
                Expires = new DateTimeOffset(Expires)
            });
        }

        /// <summary>
        /// Changes only in-memory values with nothing written to the database, and an orgId of 0
        /// means no organization.
        /// </summary>
        public void SetUserAndOrg(int userId, int orgId)
        {
            UserID = userId;
            OrganizationID = orgId == 0 ? null : orgId;
        }

        public async Task LogoutAsync()
        {
            if(SessionID == 0)
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_SessionCanNotBeEndedSessionDoesNotExist"));
            
            var session = await _obdenixDatabase.Sessions.FirstOrDefaultAsync(p => p.SessionId == SessionID);
            
            if (session == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_FailedToEndSession"));
            }
            
            session.LogoutTime = DateTime.Now;
            await _obdenixDatabase.SaveChangesAsync();

            // A cookie expiry one month in the past makes the browser discard it, while the row
            // keeps its original Expires.
            Expires = DateTime.Now.AddMonths(-1);
            Context.Response.Cookies.Append(SessionCookieKey, SessionKey.ToString(), new CookieOptions()
            {
                HttpOnly = true, Secure = Context.Request.IsHttps,
                Expires = new DateTimeOffset(Expires)
            });
        }
    }
}
