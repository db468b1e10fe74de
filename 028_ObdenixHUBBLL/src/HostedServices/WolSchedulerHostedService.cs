using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Serilog;

namespace Obdenix.HUB.BLL.HostedServices;

/// <summary>
/// The WOL (Wake-on-Lan) Scheduler service.
/// This service will read all boxschedules and execute them
/// on the time they are supposed to be run on.
/// </summary>
public class WolSchedulerHostedService : BackgroundService
{
  private readonly IServiceProvider     _serviceProvider;
  private          HttpClient           _httpClient;

  // Store last executions of schedules
  private Dictionary<int, DateTime> _lastStartUpExecuteTimes   = new Dictionary<int, DateTime>();
  private Dictionary<int, DateTime> _lastShutDownExecuteTimes = new Dictionary<int, DateTime>();

  public WolSchedulerHostedService(IServiceProvider services)
  {
    _serviceProvider = services;
    // A single HttpClient is shared by all shutdown requests for the lifetime of the service.
    _httpClient      = new HttpClient();
  }

  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
    try
    {
      while (!stoppingToken.IsCancellationRequested)
      {
        // The delay comes before the first check, so nothing runs until a minute after start.
        // Cancellation during the delay throws TaskCanceledException, which is caught below.
        await Task.Delay(60000, stoppingToken);
        Log.Verbose("Checking uptime schedules");

        try
        {
          await ExecuteStartUpSchedules();
          await ExecuteShutdownSchedules();
        }
        catch (Exception e)
        {
          Log.Error(e, e.Message);
        }
      }

      Log.Information("WOL Up-/Downtime scheduler stopped.");
    }
    catch (TaskCanceledException)
    {
      Log.Information("WOL Up-/Downtime scheduler stopped.");
    }
    catch (Exception e)
    {
      // Any other exception leaves the while loop, so no schedule runs again until the service
      // restarts.
      Log.Error(e, e.Message);
    }
  }

  /// <summary>
  /// Will handle the startup schedules
  /// </summary>
  private async Task ExecuteStartUpSchedules()
  {
    using var scope = _serviceProvider.CreateScope();

    // A new scope is created on each pass, so schedule edits in the database are picked up within
    // a minute.
    foreach (var schedule in await scope.ServiceProvider.GetService<IObdenixHUBDatabase>().BoxGroupUptimeScheduleRepository.GetAllAsync())
    {
      //Get current day schedule
      var scheduleTime = GetScheduleTime(schedule.StartUpTimes);

      //Skip if no schedule found for this day
      if (string.IsNullOrWhiteSpace(scheduleTime))
      {
        continue;
      }

      // Get scheduled time for the current day and get current time
      var scheduledTime           = TimeOnly.Parse(scheduleTime, CultureInfo.InvariantCulture);
      // Both values are local wall-clock time, so the schedules are read in the server's time
      // zone.
      var currentTime             = TimeOnly.FromTimeSpan(DateTime.Now.TimeOfDay);

      // If the last startupschedule for this boxgroup is not set or was run on another day execute it.
      if (_lastStartUpExecuteTimes.ContainsKey(schedule.BoxGroupUptimeScheduleId) && _lastStartUpExecuteTimes[schedule.BoxGroupUptimeScheduleId] == DateTime.Today)
      {
        continue;
      }

      // Execute if current time is after scheduled boottime: Ensures execution in case of timerounding effect/service restarts after scheduled time
      // Currently there is no possibility to execute a schedule multiple times a day
      if (scheduledTime >= currentTime)
      {
        continue;
      }

      Log.Verbose($"Executing startup schedule with id {schedule.BoxGroupUptimeScheduleId} at time {scheduleTime}");

      await StartUpBoxes(schedule.BoxGroupId);
      _lastStartUpExecuteTimes[schedule.BoxGroupUptimeScheduleId] = DateTime.Today;
    }
  }

  /// <summary>
  /// Will handle the shutdown schedules
  /// </summary>
  private async Task ExecuteShutdownSchedules()
  {
    using var scope = _serviceProvider.CreateScope();

    foreach (var schedule in await scope.ServiceProvider.GetService<IObdenixHUBDatabase>().BoxGroupUptimeScheduleRepository.GetAllAsync())
    {
      //Get current day schedule
      var scheduleTime = GetScheduleTime(schedule.ShutDownTimes);

      //Skip if no schedule found for this day
      if (string.IsNullOrWhiteSpace(scheduleTime))
      {
        continue;
      }

      // Get scheduled time for the current day and get current time
      var scheduledTime           = TimeOnly.Parse(scheduleTime, CultureInfo.InvariantCulture);
      var currentTime             = TimeOnly.FromTimeSpan(DateTime.Now.TimeOfDay);

      // If the last shutdownschedule for this boxgroup is not set or was run on another day execute it.
      if (_lastShutDownExecuteTimes.ContainsKey(schedule.BoxGroupUptimeScheduleId) && _lastShutDownExecuteTimes[schedule.BoxGroupUptimeScheduleId] == DateTime.Today)
      {
        continue;
      }

      // Execute if current time is after schedule shutdowntime: Ensures execution in case of timerounding effect/service restarts after scheduled time
      // Currently there is no possibility to execute a schedule multiple times a day
      if (scheduledTime > currentTime)
      {
        continue;
      }

      Log.Verbose($"Executing shutdown schedule with id {schedule.BoxGroupUptimeScheduleId} at time {scheduleTime}");

      await ShutDownBoxes(schedule.BoxGroupId);
      _lastShutDownExecuteTimes[schedule.BoxGroupUptimeScheduleId] = DateTime.Today;
    }
  }
  
  /// <summary>
  /// Will get the schedule time for the current day out of the weekly schedules provided by the database
  /// </summary>
  /// <param name="schedule">schedule representing the timetable of the current executed schedule (for all weekdays) (ex: 12:22;13:24;null;15:20;null;null;null)</param>
  /// <returns>todays timeschedule or null if there is no schedule for today</returns>
  private string GetScheduleTime(string schedule)
  {
    var today = DateTime.Today.DayOfWeek;
    // The string must hold at least seven entries separated by ';', Monday first. Fewer entries,
    // or a null string, make the lookup below throw. That exception is logged in ExecuteAsync and
    // ends the current pass.
    var times = schedule.Split(';');

    // Sunday falls to the default arm and reads index 6.
    return today switch
    {
      DayOfWeek.Monday => times[0],
      DayOfWeek.Tuesday => times[1],
      DayOfWeek.Wednesday => times[2],
      DayOfWeek.Thursday => times[3],
      DayOfWeek.Friday => times[4],
      DayOfWeek.Saturday => times[5],
      _ => times[6],
    };
  }

  /// <summary>
  /// Starts all boxes from a boxgroup with wol packages
  /// </summary>
  /// <param name="boxGroupId">boxGroupId of the group to start up</param>
  private async Task StartUpBoxes(int boxGroupId)
  {
    Log.Verbose($"Starting boxes from Boxgroup {boxGroupId}");
    using var scope      = _serviceProvider.CreateScope();
    var       boxGroup   = await scope.ServiceProvider.GetService<IObdenixHUBDatabase>()!.BoxGroups.GetBoxGroupBoxesAsync(boxGroupId);
    Log.Verbose($"Found {boxGroup.Count} box(es)");

    //Execute Wol packages for all boxes
    foreach (var box in boxGroup)
    {
      // A box is woken when it is not in the pool, or when its state is anything other than
      // Running or Initializing.
      if (!ObdenixBoxesPool.Boxes.ContainsKey(box.BoxId) ||
          (ObdenixBoxesPool.Boxes[box.BoxId].State != EObdenixBoxState.Working &&
           ObdenixBoxesPool.Boxes[box.BoxId].State != EObdenixBoxState.Initializing))
      {
        Log.Verbose($"Box {box.Box.Name} is not running executing startup...");

        //If no physical address was get before get and save it
        if (box.Box.PhysicalAddresses == null)
        {
          // The MAC addresses are fetched from the box once and stored. Later runs reuse the
          // stored value.
          await SaveBoxPhysicalAddresses(box);
        }

        // The stored value is a ';'-separated list. Empty entries are skipped below.
        var physicalAddresses = (box.Box.PhysicalAddresses).Split(';');
        foreach (var physicalAddress in physicalAddresses)
        {
          if (string.IsNullOrWhiteSpace(physicalAddress))
          {
            continue;
          }
          SendWakeOnLan(PhysicalAddress.Parse(physicalAddress));
        }
      }
      else
      {
        Log.Verbose($"Box {box.Box.Name} is already running");
      }
    }
  }

  /// <summary>
  /// Shuts all boxes from a boxgroup down
  /// </summary>
  /// <param name="boxGroupId">boxGroupId of the group to shut down</param>
  private async Task ShutDownBoxes(int boxGroupId)
  {
    Log.Verbose($"Shutting down boxes from Boxgroup {boxGroupId}");
    using var scope         = _serviceProvider.CreateScope();
    var       boxGroup      = await scope.ServiceProvider.GetService<IObdenixHUBDatabase>()!.BoxGroups.GetBoxGroupBoxesAsync(boxGroupId);
    Log.Verbose($"Found {boxGroup.Count} box(es)");


    //Execute shutdown request for all boxes
    foreach (var userGroupBox in boxGroup)
    {
      // A shutdown is sent to boxes that are missing from the pool, Running, or NotReachable.
      // Every other state counts as already shut down.
      if (!ObdenixBoxesPool.Boxes.ContainsKey(userGroupBox.BoxId) ||
          ObdenixBoxesPool.Boxes[userGroupBox.BoxId].State == EObdenixBoxState.Working ||
          ObdenixBoxesPool.Boxes[userGroupBox.BoxId].State == EObdenixBoxState.NotReachable)
      {
        Log.Verbose($"Box {userGroupBox.Box.Name} is running executing shutdown...");
        var boxRequest = GetShutDownRequest(userGroupBox);
        // Requests are awaited one at a time, so boxes are shut down in sequence.
        try
        {
          await _httpClient.SendAsync(boxRequest);
        }
        catch (Exception e)
        {
          Log.Warning(e, $"Shutdown request for box {userGroupBox.Box.Name} failed");
        }
      }
      else
      {
        Log.Verbose($"Box {userGroupBox.Box.Name} is already shut down");
      }
    }
  }

  /// <summary>
  /// Sends a wakeOnLan packet to the given physical address.
  /// </summary>
  /// <param name="target"></param>
  private void SendWakeOnLan(PhysicalAddress target)
  {
    // WoL packet is composed of 6 times 0xFF followed by 16 times the mac address of the destination machine.
    // see https://en.wikipedia.org/wiki/Wake-on-LAN#Magic_packet
    var    header  = Enumerable.Repeat((byte)0xFF, 6);
    // For a 6-byte MAC the packet is 6 + 16 × 6 = 102 bytes.
    var    payload = Enumerable.Repeat(target.GetAddressBytes(), 16).SelectMany(mac => mac);
    byte[] magicPacket = header.Concat(payload).ToArray();

    using UdpClient client = new();
    // The packet is a UDP broadcast to port 9, so it only reaches the local network segment.
    client.Send(magicPacket, magicPacket.Length, new IPEndPoint(IPAddress.Broadcast, 9));
  }

  /// <summary>
  /// Returns the shutdown request for a box.
  /// </summary>
  /// <param name="userGroupBox">The box to shut down.</param>
  /// <returns>A http request message to shut the box down.</returns>
  private HttpRequestMessage GetShutDownRequest(UserGroupBox userGroupBox)
  {
    var ip = userGroupBox.Box.IPAddress;
    // The URI set here is replaced below, where the box IP is used as the host.
    var requestMessage = new HttpRequestMessage(HttpMethod.Post, ip);
    // Basic authentication uses the username and password stored on the group-box link, joined as
    // "user:password".
    var base64Authorization = Convert.ToBase64String(Encoding.ASCII.GetBytes(userGroupBox.Username + ":" + userGroupBox.Password));
    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", base64Authorization);

    // A null ConnectionEncrypted is treated as false, so the plain HTTP port is used.
    if (userGroupBox.Box.ConnectionEncrypted.GetValueOrDefault())
    {
      requestMessage.RequestUri = new Uri($"https://{ip}:40405/device/status?option=s&delay=2");
    }
    else
    {
      requestMessage.RequestUri = new Uri($"http://{ip}:40404/device/status?option=s&delay=2");
    }

    return requestMessage;
  }

  /// <summary>
  /// Saves the physical address of a specific box
  /// </summary>
  /// <param name="box">userGroupBox</param>
  private async Task SaveBoxPhysicalAddresses(UserGroupBox box)
  {
    using var                         scope            = _serviceProvider.CreateScope();
    var                               boxesConnection  = scope.ServiceProvider.GetService<ObdenixBoxConnection>()!;
    var                               obdenixDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();
    var                               boxData          = await boxesConnection.GetBoxInfoAsync(new BoxConnectionInfo(box.Box, box));
    // The box entity is updated in place, so the caller sees the new addresses right after this
    // call.
    box.Box.PhysicalAddresses = boxData.Data.PhysicalAddresses;
    obdenixDatabase!.Boxes.Update(box.Box);
    await obdenixDatabase.SaveChangesAsync();
  }
}
