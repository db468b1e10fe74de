/*
 * Records box state changes in the database and emails notices about them, using two in-memory
 * queues that two five-second timers drain. Start stores the connection string, seeds the
 * remembered state of each box from its latest stored log, and then enables both timers.
 * LogBoxAvailability compares each reported state with the remembered one under a shared lock,
 * queues a log row for any change, and queues an email item for changes between states other than
 * New. The logger timer saves queued rows in batches, and the emailer timer reads the recipient
 * and SMTP settings and sends one mail per queued change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Common;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;


namespace Obdenix.HUB.BoxConnection;

public class ObdenixBoxesLogger
{
    /// <summary>
    /// Set by Start and read by DBContext each time a new context is built, so it must be assigned
    /// before any database access.
    /// </summary>
    private static string _connectionString;
    private static System.Timers.Timer _boxStateLoggerTimer;
    private static System.Timers.Timer _boxStateLogEmailerTimer;
    /// <summary>
    /// LogBoxAvailability fills this queue, and the logger timer drains it through
    /// DequeueOrDefault.
    /// </summary>
    private static readonly Queue<BoxAvailability> _queueBoxAvailability = new Queue<BoxAvailability>();
    /// <summary>
    /// LogBoxAvailability fills this queue, and the emailer timer drains it or clears it.
    /// </summary>
    private static readonly Queue<BoxAvailabilityEmail> _queueBoxAvailabilityEmail = new Queue<BoxAvailabilityEmail>();
    /// <summary>
    /// Holds the last known state per box ID. Start seeds it, and LogBoxAvailability updates it
    /// while holding _queueLock.
    /// </summary>
    private static readonly Dictionary<int, EObdenixBoxState> _boxesStates= new Dictionary<int, EObdenixBoxState>();
    /// <summary>
    /// One lock guards both queues and the state dictionary, so the compare-and-enqueue step in
    /// LogBoxAvailability is atomic with respect to dequeues.
    /// </summary>
    private static readonly object _queueLock = new object();

    /// <summary>
    /// Each read builds a new context with its own options, so callers own the result and dispose
    /// it through using blocks.
    /// </summary>
    private static ObdenixHubDataBaseContext DBContext
    {
        get
        {
            var dbContextOptionsBuilder = new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();
            dbContextOptionsBuilder.UseSqlServer(_connectionString, SqlServerRetryPolicy.Configure);

            return new ObdenixHubDataBaseContext(dbContextOptionsBuilder.Options);
        }
    }


    public static void Start(string connectionString)
    {
        try
        {
            _connectionString = connectionString;
            
            // Both timers use a 5000 ms interval and are only created here, so the handlers exist
            // only after Start has run.
            _boxStateLoggerTimer = new System.Timers.Timer(5 * 1000);
            _boxStateLoggerTimer.Elapsed += boxStateLoggerTimer_OnTimedEvent;
            _boxStateLoggerTimer.AutoReset = true;

            _boxStateLogEmailerTimer = new System.Timers.Timer(5 * 1000);
            _boxStateLogEmailerTimer.Elapsed += boxStateLogEmailerTimer_OnTimedEvent;
            _boxStateLogEmailerTimer.AutoReset = true;

            using (var dbContext = DBContext)
            {
                var obdenixDatabase = new ObdenixHUBDatabase(dbContext);

                // Blocks on the async calls with .Result because Start is synchronous.
                var boxes = obdenixDatabase.Boxes.GetAllAsync().Result.ToList();

                foreach (Box box in boxes)
                {
                    BoxStateLog? boxStateLog = obdenixDatabase.BoxStateLogs.GetLastLogAsync(box.BoxId).Result;
                    
                    // A box is seeded only if it has a log whose BoxState string parses as an enum
                    // member, and a box already present in the dictionary is skipped.
                    if (boxStateLog != null && !_boxesStates.ContainsKey(box.BoxId) && Enum.TryParse(boxStateLog.BoxState, out EObdenixBoxState eObdenixBoxState))
                    {
                        _boxesStates.Add(box.BoxId, eObdenixBoxState);
                    }
                }
            }

            // Timers start only after seeding, so no flush runs before the remembered states are
            // loaded. If seeding throws, the catch below still enables both timers.
            _boxStateLoggerTimer.Enabled = true;
            _boxStateLogEmailerTimer.Enabled = true;
        }
        catch(Exception e)
        {
            _boxStateLoggerTimer.Enabled = true;
            _boxStateLogEmailerTimer.Enabled = true;
        }
    }

    /// <summary>
    /// Returns null on an empty queue instead of throwing, so a drain loop that passed its Count
    /// check just before the queue emptied gets null and moves on.
    /// </summary>
    private static T? DequeueOrDefault<T>(Queue<T> queue) where T : class
    {
        lock (_queueLock)
        {
            return queue.Count > 0 ? queue.Dequeue() : null;
        }
    }


    internal static void LogBoxAvailability(int boxID, EObdenixBoxState state)
    {
        // Locked reports are ignored entirely: no row, no email and no change to the remembered
        // state.
        if (state == EObdenixBoxState.Locked)
            return;

        lock (_queueLock)
        {
            // A box never seen before yields null here.
            EObdenixBoxState? lastState = _boxesStates.TryGetValue(boxID, out var value) ? value : null;

            // A row is queued for a box seen for the first time and for every change, while a
            // repeat of the same state queues nothing.
            if (lastState != state)
            {
                _queueBoxAvailability.Enqueue(new BoxAvailability(boxID, state));
            }
            //log state change email
            if (lastState != null)
            {
                // New on either side suppresses the email but not the row: a box remembered as A
                // and reported New gets a row only, and a later report of B also gets a row only,
                // because New is then the remembered state.
                if (lastState != state && lastState != EObdenixBoxState.New && state != EObdenixBoxState.New)
                {
                    _queueBoxAvailabilityEmail.Enqueue(new BoxAvailabilityEmail(boxID, (EObdenixBoxState)lastState, state));
                }
            }

            if (!_boxesStates.ContainsKey(boxID))
            {
                _boxesStates.Add(boxID, state);
            }
            else
                _boxesStates[boxID] = state;
        }
    }


    


    /// <summary>
    /// Disables its own timer while working so ticks cannot overlap. Since the handler is async
    /// void, the try/finally is what re-enables the timer.
    /// </summary>
    private static async void boxStateLoggerTimer_OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
    {
        _boxStateLoggerTimer.Enabled = false;

        try
        {
            if (_queueBoxAvailability.Count > 0)
            {
                await using (var dbContext = DBContext)
                {
                    var obdenixDatabase = new ObdenixHUBDatabase(dbContext);

                    List<BoxStateLog> boxLogs = new List<BoxStateLog>();

                    int logCount = 0;

                    while (_queueBoxAvailability.Count > 0)
                    {
                        BoxAvailability? boxAvailability = DequeueOrDefault(_queueBoxAvailability);

                        if (boxAvailability != null)
                        {
                            BoxStateLog boxLog = new BoxStateLog();
                            boxLog.BoxId = boxAvailability.BoxID;
                            boxLog.BoxState = boxAvailability.State.ToString();
                            boxLog.LogDate = boxAvailability.LogDate;
                            boxLogs.Add(boxLog);
                            logCount++;

                            // The batch is saved once it reaches 11 rows. For example, 25 queued
                            // items are saved as 11, 11 and then the final 3 below.
                            if (logCount > 10)
                            {
                                obdenixDatabase.BoxStateLogs.AddRange(boxLogs);
                                await obdenixDatabase.SaveChangesAsync();
                                boxLogs = new List<BoxStateLog>();
                                logCount = 0;
                            }
                        }
                    }

                    // Saves the remainder that did not fill a batch.
                    if (boxLogs.Count > 0)
                    {
                        obdenixDatabase.BoxStateLogs.AddRange(boxLogs);
                        await obdenixDatabase.SaveChangesAsync();
                    }
                }
            }
        }
        catch(Exception ex){}
        finally
        {
            _boxStateLoggerTimer.Enabled = true;
        }
    }

    /// <summary>
    /// Follows the same pattern as the logger handler: the timer is off during the work and is
    /// re-enabled in finally.
    /// </summary>
    private static async void boxStateLogEmailerTimer_OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
    {
        _boxStateLogEmailerTimer.Enabled = false;
        try
        {
            if (_queueBoxAvailabilityEmail.Count > 0)
            {
            
                await using (var dbContext = DBContext)
                {
                    Setting? setting = dbContext.Settings.FirstOrDefaultAsync(p => p.SettingName == "SendEmailOnBoxStateChange").Result;

                    // A missing setting or the value "No" discards all queued email items.
                    // Re-enabling the timer here is repeated by the finally block.
                    if (setting == null || setting.SettingValue == "No")
                    {
                        lock (_queueLock)
                        {
                            _queueBoxAvailabilityEmail.Clear();
                        }
                        _boxStateLogEmailerTimer.Enabled = true;
                        return;
                        
                    }
                    
                    while (_queueBoxAvailabilityEmail.Count > 0)
                    {
                        BoxAvailabilityEmail? boxAvailabilityEmail = DequeueOrDefault(_queueBoxAvailabilityEmail);
                     
                        try
                        {
                            if (boxAvailabilityEmail != null)
                            {
                                
                                // The settings and box are read again for every queued item, so
                                // edits to them take effect without a restart.
                                Setting? emailSetting = dbContext.Settings.FirstOrDefaultAsync(p => p.SettingName == "BoxStateNotificationEmail").Result;
                                
                                Box? box = dbContext.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxAvailabilityEmail.BoxID).Result;


                                // With no recipient configured, the dequeued item is dropped
                                // without sending.
                                if (emailSetting != null && !String.IsNullOrEmpty(emailSetting.SettingValue))
                                {
                                    var email = emailSetting.SettingValue;

                                    var subject = $"The status of the Box([Name: {box.Name}, ID: {box.BoxId}) changed from {boxAvailabilityEmail.BoxStateFrom} to {boxAvailabilityEmail.BoxStateTo}";
                                    
                                    var title = $"The Obdenix Box([Name: {box.Name}, ID: {box.BoxId}) status changed";
                                    
                                    // The SMTP settings are read through .Result.SettingValue, so
                                    // a missing row throws, and the inner catch drops that item.
                                    var smtp = dbContext.Settings.FirstOrDefaultAsync(p => p.SettingName == "SMTPServer").Result.SettingValue;
                                    var port = dbContext.Settings.FirstOrDefaultAsync(p => p.SettingName == "SMTPServerPort").Result.SettingValue;
                                    var userName = dbContext.Settings.FirstOrDefaultAsync(p => p.SettingName == "SMTPServerUserName").Result.SettingValue;
                                    var password = dbContext.Settings.FirstOrDefaultAsync(p => p.SettingName == "SMTPServerPassword").Result.SettingValue;
                                    
                                    // The port text is converted with Convert.ToInt32, and
                                    // userName is passed both as the login and as the last
                                    // argument.
                                    MailManager.SendEmail(email, title, subject, smtp, Convert.ToInt32(port), userName, password, userName);
                                }
                            }
                        }
                        catch(Exception exception) {}
                    }
                }
            }
        }
        catch(Exception ex){}
        finally
        {
            // Restores the timer after any exception, including those swallowed by the empty
            // catch.
            _boxStateLogEmailerTimer.Enabled = true;
        }
    }
}
