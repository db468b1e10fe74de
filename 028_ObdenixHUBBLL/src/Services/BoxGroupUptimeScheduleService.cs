/*
 * Reads and changes the uptime schedule of a box group, which holds start-up and shut-down times
 * as strings. The schedule is read by box group ID, but updated and deleted by schedule ID. Both
 * time strings are stored exactly as passed in. Each method returns data true or false, or the
 * exception message after logging it.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    internal class BoxGroupUptimeScheduleService : IBoxGroupUptimeScheduleService
    {
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        public BoxGroupUptimeScheduleService(IObdenixHUBDatabase obdenixDatabase)
        {
            _obdenixDatabase = obdenixDatabase;
        }

        public async Task<ResponseResult> GetUptimeSchedule(int boxGroupId)
        {
            try
            {
                var schedule = await _obdenixDatabase.BoxGroupUptimeScheduleRepository.GetScheduleByBoxGroupId(boxGroupId);

                // A group with no schedule gives data false rather than an error.
                if (schedule != null)
                {
                    var scheduleResponseModel = new BoxGroupUptimeScheduleResponse(schedule);
                    return new ResponseResult<BoxGroupUptimeScheduleResponse>(data: scheduleResponseModel);
                }
                else
                {
                    return new ResponseResult<bool>(data: false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(ex.Message);
            }
        }

        /// <summary>
        /// The time strings replace the stored ones unchanged; their format is not checked here.
        /// </summary>
        public async Task<ResponseResult> UpdateUptimeSchedule(int scheduleId, string startUpTimes, string shutDownTimes)
        {
            try
            {
                var schedule = await _obdenixDatabase.BoxGroupUptimeScheduleRepository.GetScheduleById(scheduleId);

                // An unknown schedule ID returns data false and nothing is saved.
                if (schedule != null)
                {
                    schedule.StartUpTimes = startUpTimes;
                    schedule.ShutDownTimes = shutDownTimes;

                    _obdenixDatabase.BoxGroupUptimeScheduleRepository.Update(schedule);

                    await _obdenixDatabase.SaveChangesAsync();

                    return new ResponseResult<bool>(data: true);
                }
                else
                {
                    return new ResponseResult<bool>(data: false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(ex.Message);
            }
        }

        public async Task<ResponseResult> AddUptimeSchedule(int boxGroupId, string startUpTimes, string shutDownTimes)
        {
            try
            {
                // A new row is added without looking for an existing schedule of the same box
                // group.
                var schedule = new Data.Models.BoxGroupUptimeSchedule
                {
                    BoxGroupId = boxGroupId,
                    StartUpTimes = startUpTimes,
                    ShutDownTimes = shutDownTimes
                };

                _obdenixDatabase.BoxGroupUptimeScheduleRepository.Add(schedule);

                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(ex.Message);
            }
        }

        public async Task<ResponseResult> DeleteUptimeSchedule(int scheduleId)
        {
            try
            {
                // Data true is returned whenever the removal and the save finish without an
                // exception.
                await _obdenixDatabase.BoxGroupUptimeScheduleRepository.RemoveScheduleById(scheduleId);
                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(ex.Message);
            }
        }
    }
}
