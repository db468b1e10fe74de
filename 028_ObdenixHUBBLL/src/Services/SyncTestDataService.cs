/*
 * Copies user groups, their shared variable lists, MQTT variables, connections, access rights,
 * members and user settings from the hub's own database into a separate test database whose
 * connection string is stored as a setting. SyncTestDataServiceAsync lets one run at a time
 * through a process-wide semaphore, opens the test context, checks that the target calls itself a
 * test hub, then calls ClearAddTestUserGroupData and records the sync date and error flag. The
 * TestSwitch setting chooses between wiping and re-creating lists, variables and connections or
 * only adding missing ones. Instance fields hold name-to-id maps built in the group loop, which
 * later steps need.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// Keeps per-run state in instance fields; the static semaphore in SyncTestDataServiceAsync
    /// lets only one run at a time pass in the process, whichever instance it runs on.
    /// </summary>
    public class SyncTestDataService : ISyncTestDataService
    {

        /// <summary>
        /// Root provider; a fresh async scope is created from it for each run, so the source
        /// database service lives only as long as that run.
        /// </summary>
        private IServiceProvider _serviceProvider;
        /// <summary>
        /// Access-right id that this class treats as the admin right. It is checked when warning
        /// that no synced group grants it, and when deciding which test users count as admins
        /// before users are deleted.
        /// </summary>
        private const int AdminAccessRightId = 1;
        /// <summary>
        /// Name of the setting read from the test database; only the exact value "Yes" selects the
        /// destructive path.
        /// </summary>
        public const string TestSwitchSettingName = "TestSwitch";

        /// <summary>
        /// Lower-cased list name to test-database list id for every list created in the current
        /// run, whether for a group or as a validation target. CreateListInTestDbAsync fills it; it
        /// is read when linking further groups, resolving validations and copying user settings.
        /// </summary>
        private Dictionary<string, int> _addedListNames;
        /// <summary>
        /// Lower-cased connection name to the test-side connection entity already created or found
        /// in this run. A connection shared by several source groups is therefore added once and
        /// only linked again for each further group.
        /// </summary>
        private Dictionary<string, SharedConnection> _addedConnections;
        // List-column validations: TestListId, ColumnName (ToLowerInvariant), ValidationListName (ToLowerInvariant)
        private List<(int ListId, string ColumnName, string ValidationListName)> _listValidations;
        // Zuordnung der Quell-UserGroupIds zur jeweiligen Testdatenbank-UserGroup.
        // Wird in AddUsersAndMembershipsAsync verwendet, um die UserGroupUser-
        // Zuordnungen auf den Testdatenbank-Benutzern zu rekonstruieren.
        private Dictionary<int, UserGroup> _sourceToTestGroupMap;
        // Vorhandene Testdatenbank-Listen, deren Spalten zur gleichnamigen Quell-Liste passen,
        // wenn der Inhalt an Ort und Stelle durch den Abgleich ersetzt wird (Schlüssel: Kleinbuchstaben, Wert: Testdatenbank-Listen-Id).
        private Dictionary<string, int> _matchedExistingListIds;
        // Quell-Listen, die bei einem Abgleich uebersprungen wurden, weil die Testdatenbank bereits
        // eine gleichnamige Liste mit nicht passenden Spalten hat.
        private List<string> _skippedListNames;
        // Listen, deren Spalten bereits zusammenpassten, deren Zeilen aber nicht eingefuegt
        // werden konnten (z.B. verletzte Constraints der Zieltabelle) — ihr bestehender Inhalt blieb unveraendert.
        private List<string> _failedListNames;
        // Quell-Benutzer-Id -> Testdatenbank-Benutzer-Id, gefuellt in AddUsersAndMembershipsAsync.
        private Dictionary<int, int> _userIdMap;
        // Testdatenbank-Benutzer, die im aktuellen Lauf neu angelegt wurden — nur für diese
        // werden beim Einstellungsabgleich Persönliche Einstellungen eingespielt, damit die
        // Testumgebung kein verwaistes UserPreference-Zeug ansammelt.
        private HashSet<int> _createdTestUserIds;
        #region Test Sync

      /// <summary>
      /// Sets up every per-run collection; SyncTestDataServiceAsync replaces them again at the
      /// start of each run.
      /// </summary>
      public SyncTestDataService(IServiceProvider serviceProvider, IConfiguration configuration)
        {
            _serviceProvider = serviceProvider;
            _addedListNames = new Dictionary<string, int>();
            _addedConnections = new Dictionary<string, SharedConnection>();
            _listValidations = new List<(int ListId, string ColumnName, string ValidationListName)>();
            _sourceToTestGroupMap = new Dictionary<int, UserGroup>();
            // Case-insensitive comparer here, while the other name maps instead depend on their
            // keys being lower-cased before use.
            _matchedExistingListIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            _skippedListNames = new List<string>();
            _failedListNames = new List<string>();
            _userIdMap = new Dictionary<int, int>();
            _createdTestUserIds = new HashSet<int>();
        }

        /// <summary>
        /// Static, so the lock outlives service instances and scopes; with the single fixed key
        /// used below, every call in the process competes for the same one-slot semaphore.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> SyncLocks = new();

        public async Task<ResponseResult> SyncTestDataServiceAsync()
        {
            // Prevent concurrent execution per server
            var gate = SyncLocks.GetOrAdd("OnPrem", _ => new SemaphoreSlim(1, 1));
            // A zero timeout makes the wait return false at once when another run holds the slot,
            // so a second caller gets an error message instead of waiting. The gate is released
            // only in the finally block, which every later return passes through.
            if (!await gate.WaitAsync(0))
            {
                return new ResponseResult("A test data synchronization is already running.");
            }

            ObdenixHUBDatabase? testObdenixHubDatabase = null;
            ObdenixHubDataBaseContext? testDataBaseContext = null;

            try
            {
                // Resetting all maps here keeps ids from an earlier run on the same instance from
                // being applied to a test database whose rows may have changed since.
                _addedListNames = new Dictionary<string, int>();
                _addedConnections = new Dictionary<string, SharedConnection>();
                _listValidations = new List<(int ListId, string ColumnName, string ValidationListName)>();
                _sourceToTestGroupMap = new Dictionary<int, UserGroup>();
                _matchedExistingListIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                _skippedListNames = new List<string>();
                _failedListNames = new List<string>();
                _userIdMap = new Dictionary<int, int>();
                _createdTestUserIds = new HashSet<int>();

                // The scope owns the source database service; the test context below is built by
                // hand and disposed explicitly in the finally block.
                await using var scope = _serviceProvider.CreateAsyncScope();

                IObdenixHUBDatabase obdenixHubDatabase = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();

                // The test database's connection string is read from the source database's
                // settings; a missing row or an empty value ends the run before any connection is
                // opened.
                var testDbContextSetting = await obdenixHubDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "TestDbConnectionString");

                if (string.IsNullOrEmpty(testDbContextSetting?.SettingValue))
                {
                    // Returns the same message-less result as a successful run.
                    return new ResponseResult(null);
                }

                // Builds a context for the test database outside dependency injection, using the
                // shared SQL Server retry policy configuration.
                var optionsBuilder = new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();
                optionsBuilder.UseSqlServer(testDbContextSetting.SettingValue, SqlServerRetryPolicy.Configure);
                testDataBaseContext = new ObdenixHubDataBaseContext(optionsBuilder.Options);
                testObdenixHubDatabase = new ObdenixHUBDatabase(testDataBaseContext);

                // The target must identify itself as a test hub: the run writes only when the
                // target's own IsTestHub setting is exactly "Yes".
                var isTestSetting = testDataBaseContext.Settings
                    .FirstOrDefault(s => s.SettingName == "IsTestHub");

                if (isTestSetting?.SettingValue != "Yes")
                {
                    // A missing IsTestHub row or any other value ends the run with the
                    // success-shaped result and no data written.
                    return new ResponseResult(null);
                }

                // The sync date and the false error flag are written only after the whole group
                // sync has returned. If it throws, neither is written here and the catch block
                // records the error flag instead.
                await ClearAddTestUserGroupData(testObdenixHubDatabase, obdenixHubDatabase);
                await SaveLastTestSyncDate(testObdenixHubDatabase);
                await SaveLastTestSyncHadError(testObdenixHubDatabase, false);

                return new ResponseResult(null);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "An error occurred during test data synchronization: Error: {Error}", e.Message);

                // Reset the test context so the error flag can still be persisted,
                // no matter what state the failed sync left its transaction in.
                if (testObdenixHubDatabase != null && testDataBaseContext != null)
                {
                    try
                    {
                        // ToList takes a snapshot first, because changing states while enumerating
                        // the tracker would alter the sequence being read. Detaching drops every
                        // pending insert, update and delete from the failed run, so the next
                        // SaveChangesAsync writes only the error flag.
                        foreach (var entry in testDataBaseContext.ChangeTracker.Entries().ToList())
                        {
                            entry.State = EntityState.Detached;
                        }

                        // Still inside its own try, so a failure to record the flag is logged but
                        // does not replace the generic error response.
                        await SaveLastTestSyncHadError(testObdenixHubDatabase, true);
                    }
                    catch (Exception errorStateException)
                    {
                        Serilog.Log.Error(errorStateException, "Could not save test sync error state.");
                    }
                }

                // Callers see only a generic message; the details are in the log entry written
                // above.
                return new ResponseResult("An error occurred during test data synchronization.");
            }
            finally
            {
                // The context is null when the run ended before the connection string was found;
                // otherwise it is disposed here because the scope does not own it.
                if (testDataBaseContext != null)
                {
                    await testDataBaseContext.DisposeAsync();
                }

                // Runs on every path after WaitAsync succeeded, including the early returns and
                // exceptions, so the next sync can start.
                gate.Release();
            }
        }

        /// <summary>
        /// Runs the copy in a fixed order: load the groups marked for test sync, optionally clear
        /// the target, reconcile each group with its lists, variables and connections, then mirror
        /// users and memberships, optionally delete vanished users, bind validation-list references
        /// and, on the destructive path, copy user settings. The later steps read maps filled by
        /// the group loop, so they cannot move before it.
        /// </summary>
        private async Task ClearAddTestUserGroupData(IObdenixHUBDatabase testObdenixHubDatabase, IObdenixHUBDatabase obdenixHubDatabase)
        {
            // Loads every TestSyncUserGroup row from the source with its group's MQTT variables
            // and constraints, lists with validations and permissions, connections with their
            // type, and access rights, so the copy code below reads these from memory.
            var testUserGroups = await  obdenixHubDatabase.TestSyncUserGroupRepository.GetAllAsync(q => q
                                    .Include(x => x.UserGroup).ThenInclude(u => u.MqttVariables).ThenInclude(v => v.NumberConstraint)
                                    .Include(x => x.UserGroup).ThenInclude(u => u.MqttVariables).ThenInclude(v => v.RegexConstraint)
                                    .Include(x => x.UserGroup).ThenInclude(u => u.MqttVariables).ThenInclude(v => v.StringConstraints)
                                    .Include(x => x.UserGroup).ThenInclude(u => u.UserGroupSharedVariableLists).ThenInclude(l => l.SharedVariableList).ThenInclude(l => l.SharedVariableListColumnValidations)
                                    .Include(x => x.UserGroup).ThenInclude(u => u.UserGroupSharedVariableLists).ThenInclude(l => l.Permissions).ThenInclude(l => l.ColumnPermissions)
                                    .Include(x => x.UserGroup).ThenInclude(u => u.UserGroupSharedConnections).ThenInclude(l => l.SharedConnection).ThenInclude(l => l.SharedConnectionType)
                                    .Include(x => x.UserGroup).ThenInclude(v => v.UserGroupAccessRights)
                                    , "TestSyncUserGroups,UserGroupSharedConnections,UserGroupAccessRights,SharedConnections,SharedConnectionTypes,SharedVariableListColumnPermissions,SharedVariableListPermissions,SharedVariableListColumnValidations,UserGroups,MqttVariables,MqttVariableNumberConstraints,MqttVariableRegexConstraints,MqttVariableStringConstraints,SharedVariableLists");
            // The groups to sync are those referenced by TestSyncUserGroup rows in the source.
            var userGroups = testUserGroups.Select(g => g.UserGroup).ToList();

            // Systembenutzer hängen nicht an einer Gruppe, sondern an Mitgliedschaften.
            // Geladen werden die Mitgliedschaften der synchronisierten Gruppen samt Benutzern;
            // fehlende Benutzer werden später im Ziel angelegt und die Mitgliedschaften abgeglichen.
            var sourceMemberships = await LoadSourceMembershipsAsync(
                obdenixHubDatabase,
                userGroups.Select(g => g.UserGroupId).ToList());

            // Supports the Einstellungsabgleich (user settings mirror).
            var mirrorUserIds = sourceMemberships.Select(m => m.UserId).Distinct().ToList();

            // All is true on an empty sequence, so the warning is also logged when no group is
            // selected or the selected groups carry no rights at all. The run continues either
            // way.
            if (userGroups.SelectMany(g => g.UserGroupAccessRights).All(r => r.AccessRightId != AdminAccessRightId))
            {
                Serilog.Log.Warning("No user group selected for test sync carries the Admin access right — this sync will not provide any admin users to the test system.");
            }

            // Destruktive Synchronisation (Einstellung "TestSwitch" = Ja): die Ziel-Listen,
            // -Variablen und -Verbindungen werden vollstaendig ersetzt — bestehende werden
            // geleert und die Quell-Listen neu eingespielt. Bei Nein bleibt der Bestand
            // erhalten; die Gruppen selbst werden in beiden Faellen abgeglichen.
            bool destructiveSync = await IsDestructiveSyncEnabledAsync(testObdenixHubDatabase);
            // Clearing runs once, before the loop, so the destructive copy methods start from a
            // target with no lists, MQTT variables or connections and can add rows without
            // checking for existing ones.
            if (destructiveSync)
            {
                await ClearListsVariablesAndConnectionsAsync(testObdenixHubDatabase);
            }

            UserGroup? anyTestDbUserGroup = null;

            foreach (var userGroup in userGroups)
            {
                // Groups are matched by name ignoring case, e.g. a source group "Operators" reuses
                // a test group "operators". Access rights are loaded with it so
                // ReconcileUserGroupAccessRights can compare them.
                var testDbUserGroup = await testObdenixHubDatabase.UserGroupRepository
                    .FirstOrDefaultAsync(g => g.Name.ToLower() == userGroup.Name.ToLower(), "UserGroups",
                        g => g.UserGroupAccessRights);

                // A missing group is created with a new GUID as its key and saved at once, because
                // the copy methods below set foreign keys from testDbUserGroup.UserGroupId, which
                // is filled only after the save.
                if (testDbUserGroup == null)
                {
                    testDbUserGroup = new UserGroup
                    {
                        Name = userGroup.Name,
                        Key = Guid.NewGuid().ToString()
                    };

                    await testObdenixHubDatabase.UserGroupRepository.AddAsync(testDbUserGroup);
                    await testObdenixHubDatabase.SaveChangesAsync();
                }

                // Abgleich der Zugriffsrechte: neue vergeben, entzogene widerrufen.
                await ReconcileUserGroupAccessRights(userGroup, testDbUserGroup, testObdenixHubDatabase);

                // Read by AddUsersAndMembershipsAsync and RemoveUsersDeletedInSourceAsync, which
                // translate source group ids and limit their changes to synced groups.
                _sourceToTestGroupMap[userGroup.UserGroupId] = testDbUserGroup;

                // Keeps the first group; it is needed only as the creating group when
                // ResolveListValidationListIds has to create a missing validation list, whose link
                // is removed again afterwards.
                anyTestDbUserGroup ??= testDbUserGroup;

                // The destructive copy methods add without checking because the target was cleared
                // above; a list or connection already created for an earlier group in this run is
                // only linked again.
                if (destructiveSync)
                {
                    await AddLists(userGroup, testDbUserGroup, testObdenixHubDatabase, obdenixHubDatabase);
                    await AddMqttVariables(userGroup, testDbUserGroup, testObdenixHubDatabase);
                    await AddConnections(userGroup, testDbUserGroup, testObdenixHubDatabase);
                }
                else
                {
                    // Nicht destruktiv: vorhandene Listen, MQTT-Variablen und Verbindungen bleiben erhalten,
                    // nur fehlende werden ergänzt.
                    await AddListsNonDestructive(userGroup, testDbUserGroup, testObdenixHubDatabase,
                        obdenixHubDatabase);
                    await AddMqttVariablesNonDestructive(userGroup, testDbUserGroup, testObdenixHubDatabase);
                    await AddConnectionsNonDestructive(userGroup, testDbUserGroup, testObdenixHubDatabase);
                }
            }

            // Filled by AddListsNonDestructive; only the non-destructive path adds to this list
            // and to the failed list below.
            if (_skippedListNames.Count > 0)
            {
                Serilog.Log.Warning(
                    "Test sync skipped {SkippedListCount} list(s) because the test system already has a list with the same name but columns that do not match the production hub in name, type or length: {SkippedLists}. Their data was not copied.",
                    _skippedListNames.Count,
                    string.Join(", ", _skippedListNames.OrderBy(n => n)));
            }

            if (_failedListNames.Count > 0)
            {
                Serilog.Log.Warning(
                    "Test sync could not copy {FailedListCount} list(s) whose columns match but whose rows the test system rejected: {FailedLists}. Their existing data was kept unchanged.",
                    _failedListNames.Count,
                    string.Join(", ", _failedListNames.OrderBy(n => n)));
            }

            // Systembenutzer und Mitgliedschaften der synchronisierten Gruppen abgleichen.
            // Benutzer, die im Quellsystem nicht mehr existieren, werden nur bei destruktiver
            // Synchronisation (TestSwitch Ja) aus dem Testsystem entfernt.
            await AddUsersAndMembershipsAsync(sourceMemberships, testObdenixHubDatabase);
            // Runs after memberships were mirrored, so the candidate set includes users just moved
            // into synced groups.
            if (destructiveSync)
            {
                await RemoveUsersDeletedInSourceAsync(testObdenixHubDatabase, obdenixHubDatabase);
            }

            // Nach dem Listenimport, wenn jede Liste in der Testdatenbank vorhanden ist
            // — löst verbleibende Validierungs-Referenzen auf die Testdatenbank-Listen auf.
            if (anyTestDbUserGroup != null)
            {
                // Null only when no group was synced; then no list was copied and _listValidations
                // is empty anyway.
                await ResolveListValidationListIds(testObdenixHubDatabase, obdenixHubDatabase,
                    anyTestDbUserGroup.UserGroupId);
            }

            // Einstellungsabgleich: Listen- und Spalteneinstellungen der gespiegelten
            // Systembenutzer werden von der Quelle uebernommen.
            if (destructiveSync)
            {
                // Needs _userIdMap, _createdTestUserIds and the list maps from the earlier steps,
                // so it has to stay last.
                await CopyUserSettingsAsync(testObdenixHubDatabase, obdenixHubDatabase, mirrorUserIds);
            }
        }

        /// <summary>
        /// Laedt alle Mitgliedschaften der synchronisierten Quell-Gruppen (ohne Datenkontext-Tracking).
        /// </summary>
        private async Task<List<UserGroupUser>> LoadSourceMembershipsAsync(
            IObdenixHUBDatabase obdenixHubDatabase,
            List<int> sourceUserGroupIds)
        {
            // Read without tracking because these rows only feed maps and new entities in the test
            // context; the included User supplies the name fields used for matching.
            return await obdenixHubDatabase.UserGroupUserRepository
                .GetAllQueryable("UserGroupUsers,Users",
                    u => sourceUserGroupIds.Contains(u.UserGroupId))
                .Include(u => u.User)
                .AsNoTracking()
                .ToListAsync();
        }

        /// <summary>
        /// Liest die Einstellung <c>TestSwitch</c>. Nur der Wert <c>Yes</c> aktiviert die
        /// destruktive Synchronisation; bei jedem anderen Wert wird nur ergänzt.
        /// </summary>
        private async Task<bool> IsDestructiveSyncEnabledAsync(IObdenixHUBDatabase testObdenixHubDatabase)
        {
            var switchSetting = await testObdenixHubDatabase.Settings
                .FirstOrDefaultAsync(s => s.SettingName == TestSwitchSettingName);

            // Exact, case-sensitive comparison: "yes", any other value or a missing setting all
            // select the non-destructive path.
            return switchSetting?.SettingValue == "Yes";
        }

        /// <summary>
        /// Entfernt Listen samt Zeilen, Spaltenrechten, Rechten je Benutzergruppe und Spaltenbenutzereinstellungen
        /// aus dem Testsystem und leert danach Verbindungs- sowie MQTT-Variablen-Zuordnungen zur Synchronisation.
        /// </summary>
        private async Task ClearListsVariablesAndConnectionsAsync(IObdenixHUBDatabase testObdenixHubDatabase)
        {
            // Each existing list first goes through the repository's DeleteTable with its id and
            // name; its metadata rows are then removed below in bulk.
            var allListsInTestDb = await testObdenixHubDatabase.SharedVariableListRepository.GetAllAsync("SharedVariableLists");

            foreach (var variableList in allListsInTestDb)
            {
                await testObdenixHubDatabase.SharedVariableListRepository.DeleteTable(
                    variableList.SharedVariableListId,
                    variableList.Name,
                    false,
                    0);
            }

            // Alle Verknüpfungen zwischen Benutzergruppen und Listen entfernen.
            testObdenixHubDatabase.UserGroupSharedVariableListRepository.RemoveRange(
                testObdenixHubDatabase.UserGroupSharedVariableListRepository.GetAllQueryable("UserGroupSharedVariableLists"));

            // Alle Listenrechte (nach Benutzergruppe), Spaltenrechte und Spaltenbenutzereinstellungen aus dem Testsystem entfernen
            testObdenixHubDatabase.SharedVariableListColumnPermissionRepository.RemoveRange(
                testObdenixHubDatabase.SharedVariableListColumnPermissionRepository.GetAllQueryable("SharedVariableListColumnPermissions"));
            // Like every removal in this method, this only marks rows for deletion; nothing
            // reaches the database until the single save at the end.
            testObdenixHubDatabase.SharedVariableListPermissionRepository.RemoveRange(
                testObdenixHubDatabase.SharedVariableListPermissionRepository.GetAllQueryable("SharedVariableListPermissions"));
            testObdenixHubDatabase.SharedVariableListColumnUserSettingRepository.RemoveRange(
                testObdenixHubDatabase.SharedVariableListColumnUserSettingRepository.GetAllQueryable("SharedVariableListColumnUserSettings"));
            testObdenixHubDatabase.SharedVariableListColumnValidationRepository.RemoveRange(
                testObdenixHubDatabase.SharedVariableListColumnValidationRepository.GetAllQueryable("SharedVariableListColumnValidations"));
            testObdenixHubDatabase.SharedVariableListUserSettingRepository.RemoveRange(
                testObdenixHubDatabase.SharedVariableListUserSettingRepository.GetAllQueryable("SharedVariableListUserSettings"));

            // The list rows themselves are marked after their link, permission, setting and
            // validation rows.
            testObdenixHubDatabase.SharedVariableListRepository.RemoveRange(
                testObdenixHubDatabase.SharedVariableListRepository.GetAllQueryable("SharedVariableLists"));
            testObdenixHubDatabase.UserGroupSharedConnectionRepository.RemoveRange(
                testObdenixHubDatabase.UserGroupSharedConnectionRepository.GetAllQueryable("UserGroupSharedConnections"));
            testObdenixHubDatabase.SharedConnectionRepository.RemoveRange(
                testObdenixHubDatabase.SharedConnectionRepository.GetAllQueryable("SharedConnections"));
            // MQTT constraint rows are marked together with the variables they belong to, so the
            // cleared target keeps no constraint without its variable.
            testObdenixHubDatabase.MqttVariableNumberConstraintRepository.RemoveRange(
                testObdenixHubDatabase.MqttVariableNumberConstraintRepository.GetAllQueryable("MqttVariableNumberConstraints"));
            testObdenixHubDatabase.MqttVariableRegexConstraintRepository.RemoveRange(
                testObdenixHubDatabase.MqttVariableRegexConstraintRepository.GetAllQueryable("MqttVariableRegexConstraints"));
            testObdenixHubDatabase.MqttVariableStringConstraintRepository.RemoveRange(
                testObdenixHubDatabase.MqttVariableStringConstraintRepository.GetAllQueryable("MqttVariableStringConstraints"));
            testObdenixHubDatabase.MqttVariableRepository.RemoveRange(
                testObdenixHubDatabase.MqttVariableRepository.GetAllQueryable("MqttVariables"));

            // Writes all the removals staged above in one call.
            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Gleicht die Zugriffsrechte einer Testsystem-Benutzergruppe exakt mit der Quell-Gruppe ab:
        /// fehlende Rechte werden angelegt, entzogene Rechte widerrufen.
        /// </summary>
        private async Task ReconcileUserGroupAccessRights(
            UserGroup sourceUserGroup,
            UserGroup testDbUserGroup,
            IObdenixHUBDatabase testObdenixHubDatabase)
        {
            // Example: source rights {1, 3} and test rights {1, 2} remove right 2, keep right 1
            // and add right 3.
            var sourceRightIds = sourceUserGroup.UserGroupAccessRights
                .Select(r => r.AccessRightId)
                .ToHashSet();

            // A newly created test group has no loaded rights collection; it is treated as empty,
            // so every source right is added.
            var existingTestRights = testDbUserGroup.UserGroupAccessRights?.ToList() ?? new List<UserGroupAccessRight>();

            // Revoke rights that are no longer granted in the production hub.
            testObdenixHubDatabase.UserGroupAccessRightRepository.RemoveRange(
                existingTestRights.Where(r => !sourceRightIds.Contains(r.AccessRightId)));

            // Also holds revoked ids; they cannot clash with the grant loop, which only looks at
            // ids present in the source.
            var existingRightIds = existingTestRights.Select(r => r.AccessRightId).ToHashSet();

            // Grant newly granted rights.
            foreach (var sourceRightId in sourceRightIds.Where(id => !existingRightIds.Contains(id)))
            {
                // The new right is linked through the UserGroup navigation rather than by id.
                await testObdenixHubDatabase.UserGroupAccessRightRepository.AddAsync(new UserGroupAccessRight
                {
                    UserGroup = testDbUserGroup,
                    AccessRightId = sourceRightId
                });
            }

            // Saves per group, so revocations and grants are written before the group's lists,
            // variables and connections are handled.
            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Looks a source list name up first among lists created in this run, then among existing
        /// test lists refilled by the non-destructive path. Both maps are filled with lower-cased
        /// keys, hence the lower-casing here.
        /// </summary>
        private bool TryResolveTestListId(string sourceListName, out int testListId)
        {
            var key = sourceListName?.ToLowerInvariant() ?? string.Empty;
            return _addedListNames.TryGetValue(key, out testListId)
                   || _matchedExistingListIds.TryGetValue(key, out testListId);
        }

        /// <summary>
        /// Resolves only source users that AddUsersAndMembershipsAsync matched or created; users
        /// outside the synced groups' memberships have no entry.
        /// </summary>
        private bool TryResolveTestUserId(int sourceUserId, out int testUserId)
        {
            return _userIdMap.TryGetValue(sourceUserId, out testUserId);
        }

        /// <summary>
        /// Spiegelung der Systembenutzer der synchronisierten Gruppen in die Testdatenbank.
        /// Vorhandene Benutzer bleiben erhalten; noch nicht im Ziel vorhandene Quell-Benutzer
        /// werden angelegt; die Mitgliedschaften der synchronisierten Gruppen folgen der Quelle.
        /// Die Zuordnung Quell-Benutzer-Id zu Testdatenbank-Benutzer-Id steht anschliessend
        /// im <see cref="_userIdMap"/>.
        /// </summary>
        private async Task AddUsersAndMembershipsAsync(
            List<UserGroupUser> sourceMemberships,
            IObdenixHUBDatabase testObdenixHubDatabase)
        {
            // 1) Jeden Quell-Benutzer der synchronisierten Gruppen sicherstellen: vorhandene
            //    übernehmen, fehlende anlegen.
            var sourceUsers = sourceMemberships
                .Select(m => m.User)
                .Where(u => u != null)
                .DistinctBy(u => u!.UserId)
                .ToList();

            // Loads every test user once and indexes them in memory, so matching needs no query
            // per source user.
            var existingTestUsers = await testObdenixHubDatabase.Users.GetAllAsync("Users");

            // Two case-insensitive indexes on trimmed names: a source user is matched by
            // DomainUserName first, and by UserName only when that finds nothing.
            var existingTestUsersByDomainUserName = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
            var existingTestUsersByUserName = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
            foreach (var testUser in existingTestUsers)
            {
                if (!string.IsNullOrWhiteSpace(testUser.DomainUserName))
                {
                    // TryAdd keeps the first test user seen for a name, so when two test users
                    // share a trimmed name only the first can be matched.
                    existingTestUsersByDomainUserName.TryAdd(testUser.DomainUserName.Trim(), testUser);
                }
                if (!string.IsNullOrWhiteSpace(testUser.UserName))
                {
                    existingTestUsersByUserName.TryAdd(testUser.UserName.Trim(), testUser);
                }
            }

            // Neu angelegte Benutzer erhalten ihre Id erst nach dem Speichern.
            var addedUsers = new List<(int sourceUserId, User testUser)>();

            // DistinctBy above means a user in several synced groups is handled once here.
            foreach (var sourceUser in sourceUsers)
            {
                User? match = null;
                // Example: a source user with a blank DomainUserName and UserName " Tester"
                // matches a test user whose UserName is "tester", since keys are trimmed and
                // compared ignoring case.
                if (!string.IsNullOrWhiteSpace(sourceUser.DomainUserName))
                {
                    existingTestUsersByDomainUserName.TryGetValue(sourceUser.DomainUserName.Trim(), out match);
                }
                if (match == null && !string.IsNullOrWhiteSpace(sourceUser.UserName))
                {
                    existingTestUsersByUserName.TryGetValue(sourceUser.UserName.Trim(), out match);
                }

                // A matched test user is mapped but its fields are left unchanged; only its
                // memberships may change below.
                if (match != null)
                {
                    _userIdMap[sourceUser.UserId] = match.UserId;
                    continue;
                }

                // A new user gets only the four name fields from the source; its id is not known
                // until the save below.
                var testUser = new User
                {
                    FirstName = sourceUser.FirstName,
                    LastName = sourceUser.LastName,
                    UserName = sourceUser.UserName,
                    DomainUserName = sourceUser.DomainUserName
                };

                await testObdenixHubDatabase.Users.AddAsync(testUser);
                addedUsers.Add((sourceUser.UserId, testUser));
            }

            // Saving here fills the generated UserId of each added user; those ids are read right
            // after.
            await testObdenixHubDatabase.SaveChangesAsync();

            foreach (var (sourceUserId, testUser) in addedUsers)
            {
                _userIdMap[sourceUserId] = testUser.UserId;
                // Marks users created in this run; CopyUserSettingsAsync copies personal
                // preferences only for these.
                _createdTestUserIds.Add(testUser.UserId);
            }

            // 2) Mitgliedschaften der synchronisierten Gruppen den Quell-Zuordnungen angleichen;
            //    Mitgliedschaften in anderen Gruppen bleiben unangetastet.
            var syncedTestGroupIds = _sourceToTestGroupMap.Values
                .Select(g => g.UserGroupId)
                .ToHashSet();

            // Loads every membership in the test database with tracking, so memberships in synced
            // groups can be removed from this same list while others are kept.
            var existingTestMemberships = await testObdenixHubDatabase.UserGroupUserRepository
                .GetAllQueryable()
                .ToListAsync();

            // Groups memberships by test user id for the lookups in the loop below.
            var membershipsByUser = existingTestMemberships
                .GroupBy(m => m.UserId)
                .ToDictionary(g => g.Key, g => g.ToList());

            // Zielzuordnung: Testbenutzer -> Testbenutzergruppe der gespiegelten Quell-Gruppe.
            var desiredTestMemberships = new Dictionary<int, int>();
            foreach (var sourceMembership in sourceMemberships)
            {
                // TryAdd keeps the first membership seen per user, so a user who belongs to
                // several synced source groups ends up in just one synced test group. Memberships
                // whose group or user could not be mapped are skipped.
                if (_sourceToTestGroupMap.TryGetValue(sourceMembership.UserGroupId, out var testGroup)
                    && TryResolveTestUserId(sourceMembership.UserId, out var testUserId))
                {
                    desiredTestMemberships.TryAdd(testUserId, testGroup.UserGroupId);
                }
            }

            // Each desired pair ends in one of three ways: already present, left alone because the
            // user sits only in unsynced groups, or moved into the target group.
            foreach (var (testUserId, testUserGroupId) in desiredTestMemberships)
            {
                var existingForUser = membershipsByUser.TryGetValue(testUserId, out var found)
                    ? found
                    : new List<UserGroupUser>();

                // Bereits korrekt vorhanden — nichts zu tun.
                if (existingForUser.Any(m => m.UserGroupId == testUserGroupId))
                {
                    continue;
                }

                // Mitgliedschaften in anderen synchronisierten Gruppen werden durch die
                // neue Zuordnung ersetzt.
                var movedFromSyncedGroups = existingForUser
                    .Where(m => syncedTestGroupIds.Contains(m.UserGroupId))
                    .ToList();

                // Example: a test user who is only in an unsynced group keeps that membership and
                // is not added to the synced group. A user with no memberships, such as one
                // created above, falls through and is added.
                if (existingForUser.Count > 0 && movedFromSyncedGroups.Count == 0)
                {
                    // Nur in nicht synchronisierten Gruppen vorhanden — unveraendert lassen.
                    continue;
                }

                // Memberships in other synced groups are removed before adding, so the user
                // belongs to one synced group at a time; memberships in unsynced groups are kept.
                if (movedFromSyncedGroups.Count > 0)
                {
                    testObdenixHubDatabase.UserGroupUserRepository.RemoveRange(movedFromSyncedGroups);
                }

                await testObdenixHubDatabase.UserGroupUserRepository.AddAsync(new UserGroupUser
                {
                    UserGroupId = testUserGroupId,
                    UserId = testUserId
                });
            }

            // One save writes the removals and additions for all users.
            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Exaktes Spiegeln: Benutzer, die im Ziel in gespiegelten Gruppen geführt werden, im
        /// Quellsystem aber nicht mehr vorhanden sind, werden aus dem Testsystem gelöscht. Würden
        /// dadurch alle Administratoren entfernt, bleiben diese erhalten.
        /// </summary>
        private async Task RemoveUsersDeletedInSourceAsync(IObdenixHUBDatabase testObdenixHubDatabase, IObdenixHUBDatabase obdenixHubDatabase)
        {
            // Only members of synced test groups can become deletion candidates; other test users
            // are not examined.
            var syncedTestGroupIds = _sourceToTestGroupMap.Values
                .Select(g => g.UserGroupId)
                .ToHashSet();

            if (syncedTestGroupIds.Count == 0)
            {
                return;
            }

            // Read without tracking; the set removes duplicates when a user is in several synced
            // groups.
            var candidateUserIds = (await testObdenixHubDatabase.UserGroupUserRepository
                    .GetAllQueryable("UserGroupUsers", m => syncedTestGroupIds.Contains(m.UserGroupId))
                    .AsNoTracking()
                    .Select(m => m.UserId)
                    .ToListAsync())
                .ToHashSet();

            if (candidateUserIds.Count == 0)
            {
                return;
            }

            // All source users are loaded, not only members of synced groups, so a user who merely
            // left the synced groups is not deleted.
            var sourceUsers = await obdenixHubDatabase.Users.GetAllAsync("Users");

            // Domain and user names of all source users go into one case-insensitive set, so a
            // test user counts as present when either of its names equals either name of any
            // source user.
            var sourceUserKeys = sourceUsers
                .SelectMany(u => new[] { u.DomainUserName, u.UserName })
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .Select(key => key.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var testUsers = await testObdenixHubDatabase.Users.GetAllAsync("Users");

            // Example: a candidate with UserName "Old" and no DomainUserName, where no source user
            // carries "Old", becomes a deletion target.
            var deletedUserIds = testUsers
                .Where(u => candidateUserIds.Contains(u.UserId) && !HasSourceCounterpart(u, sourceUserKeys))
                .Select(u => u.UserId)
                .ToList();

            if (deletedUserIds.Count == 0)
            {
                return;
            }

            // The test groups carrying the admin access right, and below the members of those
            // groups, are read without tracking.
            var adminGroupIds = (await testObdenixHubDatabase.UserGroupAccessRightRepository
                    .GetAllQueryable(null, r => r.AccessRightId == AdminAccessRightId)
                    .AsNoTracking()
                    .Select(r => r.UserGroupId)
                    .ToListAsync())
                .ToHashSet();

            var adminUserIds = (await testObdenixHubDatabase.UserGroupUserRepository
                    .GetAllQueryable(null, m => adminGroupIds.Contains(m.UserGroupId))
                    .AsNoTracking()
                    .Select(m => m.UserId)
                    .ToListAsync())
                .ToHashSet();

            // The guard triggers only when every admin is about to be deleted: with admins {5, 7}
            // and deletions {5, 7, 9}, users 5 and 7 are kept and only 9 is deleted; with
            // deletions {5, 9}, user 5 is still deleted because 7 remains.
            if (adminUserIds.Count > 0 && adminUserIds.All(id => deletedUserIds.Contains(id)))
            {
                Serilog.Log.Warning(
                    "Test sync kept {AdminUserCount} admin user(s) that no longer exist in the source hub — deleting them would leave the test system without any admin user.",
                    adminUserIds.Count);

                deletedUserIds = deletedUserIds.Where(id => !adminUserIds.Contains(id)).ToList();

                // If only admins had been selected, nothing is deleted.
                if (deletedUserIds.Count == 0)
                {
                    return;
                }
            }

            foreach (var deletedUserId in deletedUserIds)
            {
                // Each user is removed through the repository's DeleteUser, one call per id.
                await testObdenixHubDatabase.UserGroupRepository.DeleteUser(deletedUserId);
            }

            // Noch verfolgte Mitgliedschaften der gelöschten Benutzer vom Kontext lösen.
            var staleMembershipEntries = testObdenixHubDatabase.Context.ChangeTracker.Entries()
                .Where(e => e.Entity is UserGroupUser membership && deletedUserIds.Contains(membership.UserId))
                .ToList();

            // Memberships of these users were loaded with tracking in AddUsersAndMembershipsAsync;
            // detaching them keeps later saves in this run from acting on tracked entries for
            // users DeleteUser was asked to remove.
            foreach (var entry in staleMembershipEntries)
            {
                entry.State = EntityState.Detached;
            }

            Serilog.Log.Information(
                "Test sync removed {DeletedUserCount} user(s) from the test system that no longer exist in the source hub.",
                deletedUserIds.Count);
        }

        /// <summary>
        /// True when either trimmed name of the test user is in the source key set; blank names
        /// never match.
        /// </summary>
        private static bool HasSourceCounterpart(User testUser, HashSet<string> sourceUserKeys)
        {
            return (!string.IsNullOrWhiteSpace(testUser.DomainUserName) && sourceUserKeys.Contains(testUser.DomainUserName.Trim()))
                   || (!string.IsNullOrWhiteSpace(testUser.UserName) && sourceUserKeys.Contains(testUser.UserName.Trim()));
        }

        /// <summary>
        /// Spiegelung der Listen- und Spalteneinstellungen der gemappten Systembenutzer in das
        /// Zielsystem. Persönliche Einstellungen werden nur für Testbenutzer übernommen, die in
        /// diesem Lauf neu angelegt wurden.
        /// </summary>
        private async Task CopyUserSettingsAsync(IObdenixHUBDatabase testObdenixHubDatabase, IObdenixHUBDatabase obdenixHubDatabase, List<int> mirrorUserIds)
        {
            // ---- Listeneinstellungen (Filter/Zeilen pro Seite) ----
            var sourceListSettings = await obdenixHubDatabase.SharedVariableListUserSettingRepository
                .GetAllQueryable("SharedVariableListUserSettings,SharedVariableLists",
                    s => mirrorUserIds.Contains(s.UserId))
                .Include(s => s.SharedVariableList)
                .AsNoTracking()
                .ToListAsync();

            // Only the list-and-user key pairs of existing settings are loaded; the set marks
            // which test list and user already have a setting.
            var existingListSettings = await testObdenixHubDatabase.SharedVariableListUserSettingRepository
                .GetAllQueryable("SharedVariableListUserSettings")
                .AsNoTracking()
                .Select(s => new { s.SharedVariableListId, s.UserId })
                .ToListAsync();

            var existingListSettingKeys = existingListSettings
                .Select(s => (s.SharedVariableListId, s.UserId))
                .ToHashSet();

            foreach (var setting in sourceListSettings)
            {
                // A source setting is skipped when its list or user has no test counterpart, or
                // when the pair is already taken. HashSet.Add returning false covers both an
                // existing row and a second source setting that maps to the same pair.
                if (!TryResolveTestListId(setting.SharedVariableList.Name, out var testListId)
                    || !TryResolveTestUserId(setting.UserId, out var testUserId)
                    || !existingListSettingKeys.Add((testListId, testUserId)))
                {
                    continue;
                }

                // The new row copies the rows-per-page value and the filter JSON under the test
                // list and user ids.
                await testObdenixHubDatabase.SharedVariableListUserSettingRepository.AddAsync(new SharedVariableListUserSettings
                {
                    SharedVariableListId = testListId,
                    UserId = testUserId,
                    RowsPerPage = setting.RowsPerPage,
                    FilterJson = setting.FilterJson
                });
            }

            // ---- Spalteneinstellungen (Breite/Sichtbarkeit/Anzeigeindex/Sortierung) ----
            var sourceColumnSettings = await obdenixHubDatabase.SharedVariableListColumnUserSettingRepository
                .GetAllQueryable("SharedVariableListColumnUserSettings,SharedVariableLists",
                    s => mirrorUserIds.Contains(s.UserId))
                .Include(s => s.SharedVariableList)
                .AsNoTracking()
                .ToListAsync();

            // Column settings are keyed by list, user and lower-cased column name, so "Value" and
            // "value" count as the same column.
            var existingColumnSettings = await testObdenixHubDatabase.SharedVariableListColumnUserSettingRepository
                .GetAllQueryable("SharedVariableListColumnUserSettings")
                .AsNoTracking()
                .Select(s => new { s.SharedVariableListId, s.UserId, s.ColumnName })
                .ToListAsync();

            var existingColumnSettingKeys = existingColumnSettings
                .Select(s => (s.SharedVariableListId, s.UserId, s.ColumnName?.ToLowerInvariant()))
                .ToHashSet();

            foreach (var setting in sourceColumnSettings)
            {
                // Same three checks as for list settings, now with the column name in the key.
                if (!TryResolveTestListId(setting.SharedVariableList.Name, out var testListId)
                    || !TryResolveTestUserId(setting.UserId, out var testUserId)
                    || !existingColumnSettingKeys.Add(
                        (testListId, testUserId, setting.ColumnName?.ToLowerInvariant())))
                {
                    continue;
                }

                await testObdenixHubDatabase.SharedVariableListColumnUserSettingRepository.AddAsync(new SharedVariableListColumnUserSettings
                {
                    SharedVariableListId = testListId,
                    UserId = testUserId,
                    ColumnName = setting.ColumnName,
                    DisplayIndex = setting.DisplayIndex,
                    Width = setting.Width,
                    Visible = setting.Visible,
                    SortOrder = setting.SortOrder,
                    SortDirection = setting.SortDirection
                });
            }

            // ---- Persönliche Einstellungen der in diesem Lauf neu angelegten Benutzer einspielen ----
            // Bei bereits vorhandenen Testbenutzern bleiben ihre Persönlichen Einstellungen unangetastet.
            var sourcePreferences = await obdenixHubDatabase.Context.Set<UserPreference>()
                .Where(p => mirrorUserIds.Contains(p.UserId))
                .AsNoTracking()
                .ToListAsync();

            // Only users created in this run receive preferences; a source user matched to an
            // existing test user keeps whatever preferences that user already has.
            foreach (var preference in sourcePreferences)
            {
                if (!TryResolveTestUserId(preference.UserId, out var testUserId)
                    || !_createdTestUserIds.Contains(testUserId))
                {
                    continue;
                }

                // Added straight to the context's UserPreferences set; like the settings above, it
                // is written by the single save at the end.
                testObdenixHubDatabase.Context.UserPreferences.Add(new UserPreference
                {
                    UserId = testUserId,
                    Name = preference.Name,
                    Value = preference.Value,
                    Description = preference.Description
                });
            }

            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Löst die ValidationListId in SharedVariableListColumnValidations unter Verwendung der
        /// Testdatenbank-ListIds auf, sobald alle Listen angelegt sind.
        /// </summary>
        private async Task ResolveListValidationListIds(
            IObdenixHUBDatabase testObdenixHubDatabase,
            IObdenixHUBDatabase obdenixHubDatabase,
            int testUserGroupIdForOrphanCreation)
        {
            // Nothing to bind when no copied list had a list-based validation.
            if (_listValidations.Count == 0)
            {
                return;
            }

            // Names were lower-cased when recorded, so Distinct removes repeats of the same
            // validation list.
            var validationListNames = _listValidations
                .Select(v => v.ValidationListName)
                .Distinct()
                .ToList();

            // In der Testdatenbank bereits vorhandene Validierungs-Listen nach Namen zuordnen.
            var existingTestList = await testObdenixHubDatabase.SharedVariableListRepository
                .GetAllAsync(l => validationListNames.Contains(l.Name.ToLower()));

            // Case-insensitive, so a test list named "Units" is found under the recorded key
            // "units".
            var validationListIdsByName = existingTestList
                .ToDictionary(l => l.Name, l => l.SharedVariableListId, StringComparer.OrdinalIgnoreCase);

            // Validation lists that are referenced but not present in the test database.
            var orphanValidationListNames = validationListNames
                .Where(name => !validationListIdsByName.ContainsKey(name))
                .ToList();

            // Validierungs-Listen, die in der Testdatenbank fehlen, aus der Quelle anlegen,
            // damit die Validierungs-Referenz erhalten bleibt.
            foreach (var validationListName in orphanValidationListNames)
            {
                // A missing validation list is looked up by name in the source; if it is absent
                // there too, its validations stay unbound.
                var sourceList = await obdenixHubDatabase.SharedVariableListRepository
                    .GetSharedVariableListsByNameAsync(validationListName);

                if (sourceList == null)
                {
                    continue;
                }

                // Created with keepUserGroupMapping false, so the list exists in the test database
                // without a link to the first synced group.
                var newTestListId = await CreateListInTestDbAsync(sourceList, testUserGroupIdForOrphanCreation, false,
                    testObdenixHubDatabase, obdenixHubDatabase);

                // Stored under the source's spelling; the case-insensitive dictionary still finds
                // it by the lower-cased key.
                validationListIdsByName[sourceList.Name] = newTestListId;
            }

            // Validierungen auf die Testdatenbank-Listen umstellen; die Spalten der
            // Validierungs-Listen werden dabei zwischengespeichert.
            var validationListColumnsCache = new Dictionary<int, HashSet<string>>();

            // For each recorded reference, the test-side validation row is looked up by list id
            // and lower-cased column name and pointed at the test copy of its validation list.
            foreach (var (listId, columnName, validationListName) in _listValidations)
            {
                // Missing here means neither an existing test list nor a source list with that
                // name was found.
                if (!validationListIdsByName.TryGetValue(validationListName, out var newValidationListId))
                {
                    continue;
                }

                var columnValidation = await testObdenixHubDatabase.SharedVariableListColumnValidationRepository
                    .FirstOrDefaultAsync(v => v.SharedVariableListId == listId
                                              && v.ColumnName == columnName);

                // The row was added by CreateListColumnValidationsAsync earlier in the run; if it
                // cannot be found the entry is skipped.
                if (columnValidation == null)
                {
                    continue;
                }

                // Fehlt die referenzierte Spalte in der Validierungs-Liste der Testdatenbank,
                // bleibt die Validierung ungebunden und eine Warnung wird ausgegeben.
                if (!string.IsNullOrEmpty(columnValidation.ValidationListColumnName))
                {
                    // Schema columns are fetched once per validation list id and reused for every
                    // validation that points at that list.
                    if (!validationListColumnsCache.TryGetValue(newValidationListId, out var validationColumns))
                    {
                        var schemaCols = await testObdenixHubDatabase.SharedVariableListRepository
                            .GetVariableListSchemaDataAsync(newValidationListId);

                        validationColumns = schemaCols
                            .Select(c => c.Name)
                            .ToHashSet(StringComparer.OrdinalIgnoreCase);

                        validationListColumnsCache[newValidationListId] = validationColumns;
                    }

                    // The column check ignores case; a validation whose referenced column is
                    // absent gets no list reference and is logged.
                    if (!validationColumns.Contains(columnValidation.ValidationListColumnName))
                    {
                        Serilog.Log.Warning(
                            "Test sync did not bind the list validation of column {Column} to list {ValidationList}: the test system's list with that name has no column {ValidationColumn}.",
                            columnName,
                            validationListName,
                            columnValidation.ValidationListColumnName);
                        continue;
                    }
                }

                // Reached when the validation names no column, or the named column exists.
                columnValidation.ValidationListId = newValidationListId;
            }

            // Writes all assigned ValidationListId values together.
            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Erstellt eine neue Liste (Schema und Zeilen aus der Quelle) in der Testdatenbank und gibt deren ID zurück.
        /// </summary>
        /// <param name="userGroupIdForCreation">Benutzergruppe, der die Liste beim Anlegen in der Testdatenbank zugewiesen wird.</param>
        /// <param name="keepUserGroupMapping">True, um die Liste dauerhaft der Benutzergruppe zuzuordnen;
        /// false, um die beim Anlegen entstandene Zuordnung wieder zu entfernen.</param>
        private async Task<int> CreateListInTestDbAsync(
            SharedVariableList sourceList,
            int userGroupIdForCreation,
            bool keepUserGroupMapping,
            IObdenixHUBDatabase testObdenixHubDatabase,
            IObdenixHUBDatabase obdenixDatabase)
        {
            // Systemspalten werden nicht in das Schema der Kopie übernommen.
            var schemaColumns = (await obdenixDatabase.SharedVariableListRepository.GetVariableListSchemaDataAsync(
                sourceList.SharedVariableListId)).Where(d => d.Type != SharedVariableListColumnTypeEnum.Identifier).ToList();

            // Creates the list from the source's name, description and non-identifier columns,
            // assigned to userGroupIdForCreation; the remaining arguments are fixed null and
            // false.
            var result = await testObdenixHubDatabase.SharedVariableListRepository.CreateNewTableAsync(
                sourceList.Name,
                sourceList.Description,
                null,
                schemaColumns,
                userGroupIdForCreation,
                false);

            var newId = result;

            // When the list is only a validation target, the link made for the creating group is
            // removed, so the list ends up without that group link.
            if (!keepUserGroupMapping)
            {
                // Die beim Anlegen entstandene Benutzergruppen-Verknüpfung wieder entfernen.
                var mapping = await testObdenixHubDatabase.UserGroupSharedVariableListRepository
                    .FirstOrDefaultAsync(m => m.SharedVariableListId == newId
                                              && m.UserGroupId == userGroupIdForCreation);

                if (mapping != null)
                {
                    testObdenixHubDatabase.UserGroupSharedVariableListRepository.Remove(mapping);
                    await testObdenixHubDatabase.SaveChangesAsync();
                }
            }

            // Rows are read from the source table and inserted into the new test table under the
            // same list name.
            var rows = await obdenixDatabase.SharedVariableListRepository.GetAllTableDataAsync(sourceList.Name);
            await testObdenixHubDatabase.SharedVariableListRepository.InsertTableRowsAsync(sourceList.Name, rows);

            // Registered under its lower-cased name so later groups and lookups reuse this list
            // instead of creating it again.
            _addedListNames[sourceList.Name.ToLowerInvariant()] = newId;
            return newId;
        }

        /// <summary>
        /// Destructive counterpart: creates each source connection once per run, keyed by
        /// lower-cased name, and links it to the test group. Nothing is saved here; the staged rows
        /// are written by the next SaveChangesAsync on the test context later in the run.
        /// </summary>
        private async Task AddConnections(
            UserGroup userGroup,
            UserGroup testUserGroup,
            IObdenixHUBDatabase testObdenixHubDatabase)
        {
            foreach (var sharedConnection in userGroup.UserGroupSharedConnections)
            {
                var sourceConnection = sharedConnection.SharedConnection;

                // A connection already created for an earlier group is reused, so a connection
                // shared by two source groups becomes one test connection with two links.
                if (!_addedConnections.TryGetValue(sourceConnection.Name.ToLowerInvariant(), out var newSharedConnection))
                {
                    newSharedConnection = new SharedConnection
                    {
                        Name = sourceConnection.Name,
                        SharedConnectionTypeId = sourceConnection.SharedConnectionTypeId,
                        PropertiesJson = sourceConnection.PropertiesJson,
                        Identifier = sourceConnection.Identifier
                    };

                    await testObdenixHubDatabase.SharedConnectionRepository.AddAsync(newSharedConnection);
                    _addedConnections.Add(sourceConnection.Name.ToLowerInvariant(), newSharedConnection);
                }

                // Linked through the navigation property, so the link does not need the new
                // connection's id.
                var newUserGroupSharedConnection = new UserGroupSharedConnection
                {
                    SharedConnection = newSharedConnection,
                    UserGroupId = testUserGroup.UserGroupId
                };

                await testObdenixHubDatabase.UserGroupSharedConnectionRepository.AddAsync(newUserGroupSharedConnection);
            }
        }

        /// <summary>
        /// Ordnet der Testbenutzergruppe die Verbindungen der Quell-Gruppe zu. Vorhandene gleichnamige
        /// Verbindungen werden wiederverwendet, fehlende angelegt; bestehende Zuordnungen bleiben erhalten.
        /// </summary>
        private async Task AddConnectionsNonDestructive(
            UserGroup userGroup,
            UserGroup testUserGroup,
            IObdenixHUBDatabase testObdenixHubDatabase)
        {
            // Existing links of this test group, read without tracking, so only missing links are
            // added.
            var existingTestLinks = await testObdenixHubDatabase.UserGroupSharedConnectionRepository
                .GetAllQueryable(null, l => l.UserGroupId == testUserGroup.UserGroupId)
                .AsNoTracking()
                .ToListAsync();

            var existingLinkConnectionIds = existingTestLinks.Select(l => l.SharedConnectionId).ToHashSet();

            foreach (var userGroupSharedConnection in userGroup.UserGroupSharedConnections)
            {
                var sourceConnection = userGroupSharedConnection.SharedConnection;
                var connectionNameKey = sourceConnection.Name.ToLowerInvariant();

                // Resolution order: a connection seen earlier in this run, then a test connection
                // with the same name ignoring case, else a new copy of the source connection.
                if (!_addedConnections.TryGetValue(connectionNameKey, out var testConnection))
                {
                    testConnection = await testObdenixHubDatabase.SharedConnectionRepository
                        .FirstOrDefaultAsync(c => c.Name.ToLower() == connectionNameKey);

                    if (testConnection == null)
                    {
                        testConnection = new SharedConnection
                        {
                            Name = sourceConnection.Name,
                            SharedConnectionTypeId = sourceConnection.SharedConnectionTypeId,
                            PropertiesJson = sourceConnection.PropertiesJson,
                            Identifier = sourceConnection.Identifier
                        };

                        await testObdenixHubDatabase.SharedConnectionRepository.AddAsync(testConnection);
                    }

                    // Cached even when found in the database, so later groups skip the query.
                    _addedConnections.Add(connectionNameKey, testConnection);
                }

                // An id of 0 means the connection was added in this run and not saved yet, so this
                // group cannot already link to it; otherwise a link is added only if this group
                // lacks it.
                if (testConnection.SharedConnectionId == 0 || !existingLinkConnectionIds.Contains(testConnection.SharedConnectionId))
                {
                    await testObdenixHubDatabase.UserGroupSharedConnectionRepository.AddAsync(new UserGroupSharedConnection
                    {
                        SharedConnection = testConnection,
                        UserGroupId = testUserGroup.UserGroupId
                    });
                }
            }

            // Saves per group, which also assigns ids to connections created here, so the id check
            // for the next group sees them.
            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Kopiert die Listen einer Quell-Benutzergruppe in die Testdatenbank. Eine im selben Lauf
        /// bereits angelegte Liste wird nur erneut der Benutzergruppe zugeordnet.
        /// </summary>
        private async Task AddLists(
            UserGroup userGroup,
            UserGroup testUserGroup,
            IObdenixHUBDatabase testObdenixHubDatabase,
            IObdenixHUBDatabase obdenixDatabase)
        {
            foreach (var userGroupSharedVariableList in userGroup.UserGroupSharedVariableLists)
            {
                var sharedVariableList = userGroupSharedVariableList.SharedVariableList;
                UserGroupSharedVariableList newUserGroupSharedVariableList;

                // First time in this run: the list is created with its group link kept, its column
                // validations are copied, and the link created for this group is looked up to
                // carry the permissions.
                if (!_addedListNames.TryGetValue(sharedVariableList.Name.ToLowerInvariant(), out var varListId))
                {
                    varListId = await CreateListInTestDbAsync(sharedVariableList, testUserGroup.UserGroupId, true,
                        testObdenixHubDatabase, obdenixDatabase);

                    await CreateListColumnValidationsAsync(sharedVariableList, varListId, testObdenixHubDatabase,
                        obdenixDatabase);

                    newUserGroupSharedVariableList = await testObdenixHubDatabase.UserGroupSharedVariableListRepository
                        .FirstOrDefaultAsync(l => l.UserGroupId == testUserGroup.UserGroupId
                                                  && l.SharedVariableListId == varListId);
                }
                else
                {
                    // Already created for an earlier group in this run: only a new link is added
                    // for this group.
                    newUserGroupSharedVariableList = new UserGroupSharedVariableList
                    {
                        UserGroupId = testUserGroup.UserGroupId,
                        SharedVariableListId = varListId
                    };

                    await testObdenixHubDatabase.UserGroupSharedVariableListRepository.AddAsync(newUserGroupSharedVariableList);
                }

                // Permissions are copied for every group link, so each test group gets its source
                // group's own rights on the list.
                ApplyListPermissions(userGroupSharedVariableList, newUserGroupSharedVariableList);
            }

            // Writes the links, permissions and validations staged for this group.
            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Kopiert die Spaltenvalidierungen einer Quell-Liste auf die Testdatenbank-Liste. Verweise auf
        /// Validierungs-Listen werden vorgemerkt und in <see cref="ResolveListValidationListIds"/> aufgelöst.
        /// </summary>
        private async Task CreateListColumnValidationsAsync(
            SharedVariableList sourceList,
            int testListId,
            IObdenixHUBDatabase testObdenixHubDatabase,
            IObdenixHUBDatabase obdenixDatabase)
        {
            foreach (var sourceValidation in sourceList.SharedVariableListColumnValidations)
            {
                // ValidationListId is left unset because the source id refers to the source
                // database; the reference is recorded in _listValidations and bound later by list
                // name.
                var newValidation = new SharedVariableListColumnValidation
                {
                    SharedVariableListId = testListId,
                    ColumnName = sourceValidation.ColumnName,
                    ValidationValue = sourceValidation.ValidationValue,
                    ValidationType = sourceValidation.ValidationType,
                    ValidationListColumnName = sourceValidation.ValidationListColumnName
                };

                if (sourceValidation.ValidationListId.HasValue)
                {
                    // The source validation list is read only to obtain its name.
                    var validationList = await obdenixDatabase.SharedVariableListRepository
                        .GetSharedVariableListAsync(sourceValidation.ValidationListId.Value);

                    // Recorded with lower-cased column and list names, which
                    // ResolveListValidationListIds uses as keys.
                    _listValidations.Add((testListId, sourceValidation.ColumnName.ToLowerInvariant(),
                        validationList.Name.ToLowerInvariant()));
                }

                // Staged only; the caller's later save writes it.
                await testObdenixHubDatabase.SharedVariableListColumnValidationRepository.AddAsync(newValidation);
            }
        }

        /// <summary>
        /// Überträgt die Listen- und Spaltenrechte einer Quell-Zuordnung auf die Testdatenbank-Zuordnung.
        /// </summary>
        private static void ApplyListPermissions(
            UserGroupSharedVariableList sourceUserGroupSharedVariableList,
            UserGroupSharedVariableList testUserGroupSharedVariableList)
        {
            // No permissions on the source link means none are created for the test link.
            if (sourceUserGroupSharedVariableList.Permissions == null)
            {
                return;
            }

            // A new permissions entity takes the four row-level flags from the source; column
            // permissions copy the name and read-only flag and point back to this new parent.
            var permissions = new SharedVariableListPermissions
            {
                UserGroupSharedVariableList = testUserGroupSharedVariableList,
                CanDeleteRows = sourceUserGroupSharedVariableList.Permissions.CanDeleteRows,
                CanAddRows = sourceUserGroupSharedVariableList.Permissions.CanAddRows,
                CanModifyStructure = sourceUserGroupSharedVariableList.Permissions.CanModifyStructure,
                CanClear = sourceUserGroupSharedVariableList.Permissions.CanClear
            };

            if (sourceUserGroupSharedVariableList.Permissions.ColumnPermissions != null)
            {
                foreach (var columnPermission in sourceUserGroupSharedVariableList.Permissions.ColumnPermissions)
                {
                    permissions.ColumnPermissions.Add(new SharedVariableListColumnPermissions
                    {
                        ColumnName = columnPermission.ColumnName,
                        IsReadOnly = columnPermission.IsReadOnly,
                        SharedVariableListPermissions = permissions
                    });
                }
            }

            // Attached through the navigation property, so it is saved with the link by the
            // caller's next SaveChangesAsync.
            testUserGroupSharedVariableList.Permissions = permissions;
        }

        // ---------------------------------------------------------------------
        // Non-destructive path
        // ---------------------------------------------------------------------

        /// <summary>
        /// Gleicht die Listen einer Quell-Benutzergruppe mit der Testbenutzergruppe ab:
        /// fehlende Listen werden kopiert, gleichnamige Listen mit passenden Spalten erhalten
        /// den Inhalt der Quelle, gleichnamige Listen mit abweichenden Spalten werden übersprungen.
        /// </summary>
        private async Task AddListsNonDestructive(
            UserGroup userGroup,
            UserGroup testUserGroup,
            IObdenixHUBDatabase testObdenixHubDatabase,
            IObdenixHUBDatabase obdenixDatabase)
        {
            // Links of this test group, read once without tracking; the id set grows as links are
            // added, so a repeated source entry for the same list does not create a second link.
            var existingTestLinks = await testObdenixHubDatabase.UserGroupSharedVariableListRepository
                .GetAllQueryable(null, l => l.UserGroupId == testUserGroup.UserGroupId)
                .AsNoTracking()
                .ToListAsync();

            var existingLinkListIds = existingTestLinks.Select(l => l.SharedVariableListId).ToHashSet();

            foreach (var userGroupSharedVariableList in userGroup.UserGroupSharedVariableLists)
            {
                var sourceList = userGroupSharedVariableList.SharedVariableList;
                var listNameKey = sourceList.Name.ToLowerInvariant();

                // Eine schon als nicht passend oder fehlerhaft erkannte Liste auch für weitere
                // Benutzergruppen überspringen.
                if (_skippedListNames.Contains(sourceList.Name, StringComparer.OrdinalIgnoreCase)
                    || _failedListNames.Contains(sourceList.Name, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                UserGroupSharedVariableList? testListLink = null;
                bool linkCreated = false;
                int testListId;

                // Three sources for the test list id, in order: a list created in this run, an
                // existing list refilled in this run, or a lookup by name in the test database.
                if (_addedListNames.TryGetValue(listNameKey, out var existingTestListId))
                {
                    // Schon in dieser Sitzung eingefügt — einfach wiederverwenden.
                    testListId = existingTestListId;
                }
                else if (_matchedExistingListIds.TryGetValue(listNameKey, out var matchedListId))
                {
                    // Schon in dieser Sitzung ersetzt — was noch fehlt ist diese Benutzergruppen-Verknüpfung.
                    testListId = matchedListId;
                }
                else
                {
                    var existingTestList = await testObdenixHubDatabase.SharedVariableListRepository
                        .FirstOrDefaultAsync(l => l.Name.ToLower() == listNameKey);

                    // No list with this name: it is created with its link and validations, as on
                    // the destructive path.
                    if (existingTestList == null)
                    {
                        // Keine gleichnamige Liste in der Testdatenbank — Liste samt Validierungen
                        // und Berechtigungen neu anlegen.
                        testListId = await CreateListInTestDbAsync(sourceList, testUserGroup.UserGroupId, true,
                            testObdenixHubDatabase, obdenixDatabase);

                        await CreateListColumnValidationsAsync(sourceList, testListId, testObdenixHubDatabase,
                            obdenixDatabase);

                        testListLink = await testObdenixHubDatabase.UserGroupSharedVariableListRepository
                            .FirstOrDefaultAsync(l => l.UserGroupId == testUserGroup.UserGroupId
                                                  && l.SharedVariableListId == testListId);

                        // Set so the new link's permissions are applied below; adding the id makes
                        // the generic link step skip this list.
                        linkCreated = true;
                        existingLinkListIds.Add(testListId);
                    }
                    else if (await ListColumnsMatchAsync(sourceList, existingTestList, testObdenixHubDatabase,
                                 obdenixDatabase))
                    {
                        // Gleichnamige Liste mit passenden Spalten: ihren Inhalt durch die Quelldaten ersetzen.
                        var productionTableData = await obdenixDatabase.SharedVariableListRepository
                            .GetAllTableDataAsync(sourceList.Name);

                        // Eine Zeile, die die Zieltabelle nicht einfügen kann (z. B. eine verletzte
                        // Einschränkung), darf nicht zum Abbruch des ganzen Synchronisationsvorgangs führen; die Tabelle bleibt unverändert.
                        try
                        {
                            // Receives all source rows; if it throws, the list is recorded as
                            // failed, no link is added for this group and later groups skip the
                            // list as well.
                            await testObdenixHubDatabase.SharedVariableListRepository
                                .ReplaceTableRowsForTestSyncAsync(existingTestList.Name, productionTableData);
                        }
                        catch (Exception exception)
                        {
                            Serilog.Log.Warning(
                                exception,
                                "Test sync could not copy list {ListName} into the test system: {Error}",
                                sourceList.Name,
                                exception.Message);

                            _failedListNames.Add(sourceList.Name);
                            continue;
                        }

                        // Remembered so later groups, validation binding and the settings copy
                        // reuse this list without refilling it.
                        _matchedExistingListIds[listNameKey] = existingTestList.SharedVariableListId;
                    
                        testListId = existingTestList.SharedVariableListId;
                    }
                    else
                    {
                        // Same name but different columns: recorded and skipped for this and every
                        // later group, and the test list is not touched.
                        _skippedListNames.Add(sourceList.Name);
                        continue;
                    }
                }

                // Adds a link only when this group lacks one; an existing link keeps its current
                // permissions because linkCreated stays false.
                if (!linkCreated && !existingLinkListIds.Contains(testListId))
                {
                    testListLink = new UserGroupSharedVariableList
                    {
                        UserGroupId = testUserGroup.UserGroupId,
                        SharedVariableListId = testListId
                    };

                    await testObdenixHubDatabase.UserGroupSharedVariableListRepository.AddAsync(testListLink);
                    existingLinkListIds.Add(testListId);
                    linkCreated = true;
                }

                // Source permissions are applied only to links created in this call.
                if (linkCreated && testListLink != null)
                {
                    ApplyListPermissions(userGroupSharedVariableList, testListLink);
                }

                // Saves after each list, so one list's link and permissions are written before the
                // next list's table operations run.
                await testObdenixHubDatabase.SaveChangesAsync();
            }

            await testObdenixHubDatabase.SaveChangesAsync();
        }
     

        /// <summary>
        /// Vergleicht Spaltennamen, Datentypen und Textlängen zweier Listen. Gibt true zurück, wenn
        /// die Testliste die Zeilen der Quell-Liste aufnehmen kann.
        /// </summary>
        private static async Task<bool> ListColumnsMatchAsync(
            SharedVariableList sourceList,
            SharedVariableList testList,
            IObdenixHUBDatabase testObdenixHubDatabase,
            IObdenixHUBDatabase obdenixDatabase)
        {
            // Each schema is read from its own database, so the test list is compared by its
            // actual columns.
            var sourceColumns = await obdenixDatabase.SharedVariableListRepository
                .GetVariableListSchemaDataAsync(sourceList.SharedVariableListId);

            var testColumns = await testObdenixHubDatabase.SharedVariableListRepository
                .GetVariableListSchemaDataAsync(testList.SharedVariableListId);

            // "Passen die Spalten zusammen" = gleiche Spaltennamen und Datentypen nach einer
            // stabilen (Name, Typ)-Sortierung.
            var sourceFingerprint = SortedColumnFingerprint(sourceColumns);
            // Example: source (Name, String, 50) plus a non-string Count against test (count, same
            // type) plus (name, String, 100) both sort to name then count; names and types match,
            // and 100 ≥ 50 and 0 ≥ 0, so the lists match. A test length of 40 would fail.
            var testFingerprint = SortedColumnFingerprint(testColumns);

            // Names and types must match pair by pair after sorting, so column order in the table
            // does not matter, but any extra, absent or renamed column fails.
            if (!sourceFingerprint.Select(f => (f.Name, f.Type)).SequenceEqual(testFingerprint.Select(f => (f.Name, f.Type))))
            {
                return false;
            }

            // Bei Textspalten muss die Ziel-Spalte mindestens so lang sein wie die Quell-Spalte.
            return sourceFingerprint.Zip(testFingerprint,
                    (source, test) => test.StringCapacity >= source.StringCapacity)
                .All(fits => fits);
        }

        /// <summary>
        /// Builds a comparable column list: drops only identifier-type columns named ID in any
        /// case, lower-cases names, sorts by name then type and adds the string capacity. An
        /// identifier column with another name, or a non-identifier column named ID, is kept.
        /// </summary>
        internal static List<(string Name, SharedVariableListColumnTypeEnum Type, int StringCapacity)> SortedColumnFingerprint(
            IEnumerable<SharedVariableListSchemaColumnData> columns)
        {
            return columns
                .Where(c => c.Type != SharedVariableListColumnTypeEnum.Identifier
                            || !string.Equals(c.Name, "ID", StringComparison.OrdinalIgnoreCase))
                .Select(c => (Name: c.Name.ToLowerInvariant(), Type: c.Type, StringCapacity: StringCapacityOf(c)))
                .OrderBy(c => c.Name)
                .ThenBy(c => c.Type)
                .ToList();
        }

        private static int StringCapacityOf(SharedVariableListSchemaColumnData column)
        {
            // Non-string columns get 0, so the capacity check always passes for them.
            if (column.Type != SharedVariableListColumnTypeEnum.String)
            {
                return 0;
            }

            // A null length or -1 counts as unlimited, int.MaxValue; so an unlimited source column
            // fits only an unlimited test column, while a source length of 50 fits any test length
            // from 50 up.
            return column.MaxLength is null or -1 ? int.MaxValue : column.MaxLength.Value;
        }

        /// <summary>
        /// Destructive counterpart: copies every MQTT variable of the source group into the test
        /// group without looking for existing ones, since the target was cleared before the group
        /// loop.
        /// </summary>
        private async Task AddMqttVariables(
            UserGroup userGroup,
            UserGroup testUserGroup,
            IObdenixHUBDatabase testObdenixHubDatabase)
        {
            foreach (var mqttVariable in userGroup.MqttVariables)
            {
                await CreateTestMqttVariableAsync(mqttVariable, testUserGroup, testObdenixHubDatabase);
            }

            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Kopiert nur MQTT-Variablen, deren Topic-Bezeichner für diese
        /// Benutzergruppe in der Testdatenbank noch nicht vorhanden ist.
        /// </summary>
        private async Task AddMqttVariablesNonDestructive(
            UserGroup userGroup,
            UserGroup testUserGroup,
            IObdenixHUBDatabase testObdenixHubDatabase)
        {
            // Only variables of this test group are loaded, so the same topic under another group
            // does not block a copy.
            var existingTestMqttVariables = await testObdenixHubDatabase.MqttVariableRepository
                .FindAsync(v => v.UserGroupId == testUserGroup.UserGroupId, true, "MqttVariables");

            // Verglichen wird nur der Teil des Topics nach dem ersten Backslash.
            var existingIdentifiers = existingTestMqttVariables
                .Select(v => GetMqttTopicIdentifier(v.Topic))
                .Where(t => t != null)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var mqttVariable in userGroup.MqttVariables)
            {
                var identifier = GetMqttTopicIdentifier(mqttVariable.Topic);

                // A source variable with no topic is always copied; one whose identifier already
                // exists in this test group is skipped.
                if (identifier != null && existingIdentifiers.Contains(identifier))
                {
                    continue;
                }

                await CreateTestMqttVariableAsync(mqttVariable, testUserGroup, testObdenixHubDatabase);
            }

            await testObdenixHubDatabase.SaveChangesAsync();
        }

        /// <summary>
        /// Liefert den Teil eines MQTT-Topics nach dem ersten Backslash, ohne Backslash das ganze Topic.
        /// Null, wenn kein Topic gesetzt ist.
        /// </summary>
        private static string? GetMqttTopicIdentifier(string? topic)
        {
            if (topic == null)
            {
                return null;
            }

            // Example: topic a\b\c yields b\c; a topic without a backslash is returned whole.
            var separatorIndex = topic.IndexOf('\\');
            return separatorIndex < 0 ? topic : topic.Substring(separatorIndex + 1);
        }

        private static async Task CreateTestMqttVariableAsync(
            MqttVariable mqttVariable,
            UserGroup testUserGroup,
            IObdenixHUBDatabase testObdenixHubDatabase)
        {
            // Copies the variable's data fields into the test group; constraints are attached
            // through navigation properties afterwards and saved with the variable by the caller's
            // next save.
            var testMqttVariable = new MqttVariable
            {
                UserGroupId = testUserGroup.UserGroupId,
                Topic = mqttVariable.Topic,
                LastValue = mqttVariable.LastValue,
                DataType = mqttVariable.DataType,
                Timestamp = mqttVariable.Timestamp,
                AllowConstraintEmptyString = mqttVariable.AllowConstraintEmptyString
            };

            // Added before the constraints are set; the tracked entity carries the navigation
            // assignments that follow into the save.
            await testObdenixHubDatabase.MqttVariableRepository.AddAsync(testMqttVariable);

            if (mqttVariable.NumberConstraint != null)
            {
                testMqttVariable.NumberConstraint = new MqttVariableNumberConstraint
                {
                    MaxValue = mqttVariable.NumberConstraint.MaxValue,
                    MinValue = mqttVariable.NumberConstraint.MinValue,
                    TickSize = mqttVariable.NumberConstraint.TickSize
                };
            }

            if (mqttVariable.RegexConstraint != null)
            {
                testMqttVariable.RegexConstraint = new MqttVariableRegexConstraint
                {
                    Regex = mqttVariable.RegexConstraint.Regex
                };
            }

            if (mqttVariable.StringConstraints != null)
            {
                // New constraint entities point back at the new variable; a null source collection
                // skips this block, an empty one yields an empty list.
                var stringConstraints = new List<MqttVariableStringConstraint>();

                foreach (var constraint in mqttVariable.StringConstraints)
                {
                    stringConstraints.Add(new MqttVariableStringConstraint
                    {
                        MqttVariable = testMqttVariable,
                        Value = constraint.Value
                    });
                }

                testMqttVariable.StringConstraints = stringConstraints;
            }
        }

        // ---------------------------------------------------------------------
        // Shared helpers
        // ---------------------------------------------------------------------

        private async Task SaveLastTestSyncDate(IObdenixHUBDatabase testObdenixHubDatabase)
        {
            // Creates the LastTestSyncDate setting on first use and otherwise overwrites it; the
            // value is the current UTC time in round-trip ISO 8601 format.
            var lastTestSyncDate = await testObdenixHubDatabase.Settings
                .FirstOrDefaultAsync(s => s.SettingName == "LastTestSyncDate");

            if (lastTestSyncDate != null)
            {
                lastTestSyncDate.SettingValue = DateTime.UtcNow.ToString("o");
                testObdenixHubDatabase.Settings.Update(lastTestSyncDate);
            }
            else
            {
                await testObdenixHubDatabase.Settings.AddAsync(new Setting
                {
                    SettingName = "LastTestSyncDate",
                    SettingValue = DateTime.UtcNow.ToString("o"),
                    SettingType = "PlainText"
                });
            }

            await testObdenixHubDatabase.SaveChangesAsync();
        }

        private async Task SaveLastTestSyncHadError(IObdenixHUBDatabase testObdenixHubDatabase, bool hadError)
        {
            var lastTestSyncHadError = await testObdenixHubDatabase.Settings
                .FirstOrDefaultAsync(s => s.SettingName == "LastTestSyncHadError");

            // Stored as "Yes" or "No", the same string form that the other settings in this class
            // are compared against.
            string value = hadError ? "Yes" : "No";

            // Same upsert as SaveLastTestSyncDate; the save runs at once, so the flag is written
            // even when it is the only pending change.
            if (lastTestSyncHadError != null)
            {
                lastTestSyncHadError.SettingValue = value;
                testObdenixHubDatabase.Settings.Update(lastTestSyncHadError);
            }
            else
            {
                await testObdenixHubDatabase.Settings.AddAsync(new Setting
                {
                    SettingName = "LastTestSyncHadError",
                    SettingValue = value,
                    SettingType = "PlainText"
                });
            }

            await testObdenixHubDatabase.SaveChangesAsync();
        }

        #endregion
    }
}
