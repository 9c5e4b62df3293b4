/*
 * Handles a POST request that turns a submitted meeting plan set into a scheduled job or an
 * immediate task. It passes the request's two lists and login user ID to the notification task
 * service. The constructor stores five injected services in private properties. A private helper
 * decides whether a planned time of day is close enough to the current time, within optional early
 * and late margins in minutes.
 */
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.IServices;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using static NORNEZA.BaseData.Domain.Enums.Common;
using static NORNEZA.WebApi.Models.CustomClass;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    [Route("api/PP/SC")]
    [TypeFilter(typeof(NORNEZA.WebApi.Models.CustomActionFilterAttribute))]
    public partial class SCController : AuthorizeApiController<T_SC_MT_PLAN_SET>
    {
        private IFMNotificationTaskService NotificationTaskService { get; set; }
        private IFMUserService UserService { get; set; }
        private IPFSysLogService SysLogService { get; set; }
        private ISCMTMeetingService _serivce { get; set; }
        private IFMSyncLogDetailService SyncLogDetailService { get; set; }
        public SCController(IFMNotificationTaskService notificationTaskService,
            IPFSysLogService sysLogService,
            IFMUserService userService,
            ISCMTMeetingService scMTMeetingService,
            IFMSyncLogDetailService syncLogDetailService)
        {
            NotificationTaskService = notificationTaskService;
            UserService = userService;
            SysLogService = sysLogService;
            _serivce = scMTMeetingService;
            SyncLogDetailService = syncLogDetailService;
        }

        #region Private 

        /// <summary>
        /// 检查定时，在允许范围内返回True，表示运行时间正确,如果不在，返回False
        /// </summary>
        /// <param name="RUNSETTIME">计划的时间</param>
        /// <param name="dtNow">当前日期</param>
        /// <param name="minAdvance">可提前的分钟数</param>
        /// <param name="minLaster">可以延后的分钟</param>
        /// <returns></returns>
        private bool ISTimeOK(DateTime? RUNSETTIME, DateTime dtNow, int minAdvance, int minLaster)
        {
            // A missing planned time is never accepted.
            if (RUNSETTIME == null)
            {
                return false;
            }
            else
            {
                if (RUNSETTIME != null)
                {
                    // With both margins zero, the check falls through to an exact hour-and-minute
                    // match below; otherwise a minute window is used.
                    if (minAdvance != 0 || minLaster != 0)
                    {
                        // Combines today's date with the plan's time of day, so the plan's own
                        // date is ignored. For example, a plan time of 08:30:00 checked at 08:35
                        // is treated as 08:30 today.
                        DateTime dtchecktime = Convert.ToDateTime(dtNow.ToString("yyyy-MM-dd") + RUNSETTIME.Value.ToString(" HH:mm:ss"));
                        //可以有提前有滞后
                        if (minAdvance > 0 && minLaster > 0)
                        {
                            if (dtNow.AddMinutes(-1 * minAdvance) <= dtchecktime && dtchecktime <= dtNow.AddMinutes(minLaster))
                            {
                                return true;
                            }
                            //可以提前不能滞后
                        }
                        else if (minAdvance > 0)
                        {
                            // Accepts a planned time that has already passed by up to minAdvance
                            // minutes. For example, with minAdvance 10 at 08:35, 08:25 through
                            // 08:35 pass, so 08:30 returns true.
                            if (dtNow.AddMinutes(-1 * minAdvance) <= dtchecktime && dtchecktime <= dtNow)
                            {
                                return true;
                            }
                            //不能提前可以滞后
                        }
                        else
                        {
                            // Reached whenever minAdvance is not positive, and accepts a planned
                            // time up to minLaster minutes after now. If minLaster is zero here,
                            // only a time equal to now to the second passes.
                            if (dtNow <= dtchecktime && dtchecktime <= dtNow.AddMinutes(minLaster))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Seconds are dropped on both sides, so this holds for the whole matching
                        // minute.
                        if (RUNSETTIME.Value.ToString("HH:mm") == dtNow.ToString("HH:mm"))
                        {
                            return true;
                        }
                    }
                }
                // Reached when the planned time falls outside the window that applied.
                return false;
            }
        }

        #endregion

        #region Meeting
        /// <summary>
        /// 创建会议请求
        /// </summary>
        [HttpPost("CreateMeetingPlanSet")]
        public JsonActionResult<bool> CreatePreShiftMeeting([FromBody] KeywordFilter filter)
        {
            // The lambda's result becomes the response payload, where false means the plan set was
            // not processed.
            return SafeExecute<bool>(() =>
            {
                //运行状态: 计划时间 < 1 创建定时， >= 1 创建任务
                if (StaticClass.EnumDicRUN_TYPE[((int)RUN_TYPE.TimeRun).ToString()] != filter.T_SC_MT_PLAN_SET.CRMPLAN_RUN_TYPE)
                {
                    //手动
                    if (StaticClass.EnumDicRUN_TYPE[((int)RUN_TYPE.HanldRun).ToString()] == filter.T_SC_MT_PLAN_SET.CRMPLAN_RUN_TYPE)
                    {
                        //创建立即执行会议生成任务
                        var createTaskResult = NotificationTaskService.CreateTimeRunPreShiftTask(filter.T_SC_MT_PLAN_SET, filter.List1, filter.List2, filter.LoginUserID, true);
                        // Only the SystemError code counts as failure; any other error code still
                        // ends in true.
                        if (createTaskResult.ErrCode == NORNEZA.Infrastructure.Api.ErrCodes.SystemError)
                        {
                            return false;

                        }
                    }
                    else
                    {
                        // Run types that are neither timed nor manual are rejected without calling
                        // any service.
                        return false;
                    }
                }
                else
                {
                    //创建定时任务
                    var timeset = NotificationTaskService.CreateTimeRunPreShiftTaskSet(filter.T_SC_MT_PLAN_SET, filter.List1, filter.List2, filter.LoginUserID);
                    // As with the manual path, only SystemError stops the request; other codes
                    // fall through to true.
                    if (timeset.ErrCode == NORNEZA.Infrastructure.Api.ErrCodes.SystemError)
                    {
                        return false;

                    }

                }

                return true;
            });
        }
        #endregion

    }
}
