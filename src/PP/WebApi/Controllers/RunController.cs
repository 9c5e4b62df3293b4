/*
 * Generates department shift schedules for a configurable number of days ahead, one run per call
 * of the Running endpoint. The endpoint reads the organisation's base config to fix a horizon
 * date. It loads every enabled department calendar configuration that still needs days filled in,
 * together with its shifts, its teams, the class details and the team members. For each
 * configuration it rebuilds the rotation position from recent schedules and walks the dates up to
 * the horizon, adding a schedule per team and a detail row per member on working days. All new
 * rows and every loaded configuration's advanced CURR_TIME are then written in one commit.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.Model;
using NORNEZA.Infrastructure.Core;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.PP.WebApi.Controllers
{   
    /// <summary>
    /// Routes this controller under api/PP/DepartmentCalendar and runs each action through
    /// CustomActionFilterAttribute.
    /// </summary>
    [Route("api/PP/DepartmentCalendar")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]
    public class RunController : NORNEZAApiController<T_FM_BASE_CONFIG>
    {
        #region 定时任务调用人员日历
        /// <summary>
        /// 进行日历设置(心跳间隔)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Running")]
        public JsonActionResult<bool> Running([FromBody] KeywordFilter filter)
        {
            // The whole run is handed to SafeExecute, and the lambda returns true once the commit
            // step has been issued.
            return SafeExecute(() =>
            {
                // The base config is looked up with the org id as its key; without it there is no
                // horizon, so the run stops with error 010002.
                var config = GetEntityByRedis<T_FM_BASE_CONFIG>(filter.GetOrgId().ToString(), filter.GetOrgId());
                if (config == null)
                    ThrowError("010002");

                var days = config.CALENDAR_DAYS;//获取时间范围
                // Example: with CALENDAR_DAYS 7 and a current time of Monday 10:30, the horizon is
                // the following Monday at 00:00. Configurations whose CURR_TIME has already
                // reached it are excluded by the query below.
                DateTime perEndDay = DateTime.Now.AddDays(days).Date;

                //定时任务找到符合条件的部门日历配置
                var configData = GetEntities<T_FM_DEPARTMENT_CALENDAR_CONFIG>(
                    d => d.ENABLE_STATUS == (int)FMEnableStatusEnum.是 &&
                        d.ORG_ID == filter.OrgId &&
                        d.CURR_TIME < perEndDay &&
                        d.END_TIME >= DateTime.Now &&
                        d.Nav_DepartmentCalendarConfigDetail.Any() &&
                        d.Nav_DepartmentCalendarConfigTeam.Any(),
                    filter,
                    new string[] {
                        nameof(T_FM_DEPARTMENT_CALENDAR_CONFIG.Nav_Calendar) + "." +
                        nameof(T_FM_CALENDAR.Nav_Holiday) + "." +
                        nameof(T_FM_HOLIDAY.Nav_HolidayDetails),
                        nameof(T_FM_DEPARTMENT_CALENDAR_CONFIG.Nav_DepartmentCalendarConfigDetail),
                        nameof(T_FM_DEPARTMENT_CALENDAR_CONFIG.Nav_DepartmentCalendarConfigTeam)}
                    ).ToList();
                //瞄日历配置找到相应的班次
                var classIds = configData.SelectMany(i => i.Nav_DepartmentCalendarConfigDetail).Select(i => i.CLASS_ID).ToArray();
                //获取所有的班组Id
                var teamIds = configData.SelectMany(i => i.Nav_DepartmentCalendarConfigTeam).Select(i => i.TEAM_ID).ToArray();

                //查出班次详情
                var classData = GetEntities<T_FM_CLASS>(i => classIds.Contains(i.ID), filter, nameof(T_FM_CLASS.Nav_ClassDetail));
                //查出班组组员
                var groupData = GetEntities<T_FM_TEAM_PERSON>(i => teamIds.Contains(i.TEAM_ID), filter);


                //循环到每个部门的人员日历表
                //日历循环
                //找到当前人员日历相应的班组
                //循环班组找班次
                //循环当前班次找班组中的人
                List<T_FM_DEPARTMENT_SCHEDULING> shiftList = new List<T_FM_DEPARTMENT_SCHEDULING>();
                List<T_FM_DEPARTMENT_SCHEDULING_DETAIL> shiftDetailList = new List<T_FM_DEPARTMENT_SCHEDULING_DETAIL>();

                List<ControlNodelModel> options = new List<ControlNodelModel>();
                BaseFilter baseFilter = new BaseFilter(filter.OrgId);
                baseFilter.Order = DbOrder.Asc;
                baseFilter.Level = -1;
                baseFilter.IsParentData = false;
                baseFilter.SelectField = new[] { "ID" };
                // Only type-1 departments are read, and only their ID, because the ID is used
                // solely to pick out each department's configurations.
                var departmentAll = GetEntities<T_FM_DEPARTMENT>(x => x.DEPARTMENT_TYPE == 1, baseFilter);

                //循环到日历配置为部门
                string[] weeks = new string[7] { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };
                foreach (var department in departmentAll)
                {
                    // A configuration whose DEPARTMENT_ID matches no type-1 department is never
                    // walked, but it is still part of configData and is included in the final
                    // CURR_TIME update.
                    var Configdata = configData.Where(i => i.DEPARTMENT_ID == department.ID).ToList();

                    //循环每一个日历配置
                    foreach (var sh in Configdata)
                    {
                        // Where this configuration stood, so a failure can take back what it built.
                        var shiftCount = shiftList.Count;
                        var shiftDetailCount = shiftDetailList.Count;
                        // The starting date is kept so the catch block can put it back after a
                        // failure.
                        var currTime = sh.CURR_TIME;
                        //下面写报错不停止
                        try
                        {
                            //获取排序的班组
                            var teamData = sh.Nav_DepartmentCalendarConfigTeam.OrderBy(i => i.NUM).ToList();
                            //按序号分组班组
                            var groupUnits = teamData.GroupBy(i => i.NUM).ToList();

                            //获取班次
                            List<T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL> orderClass = sh.Nav_DepartmentCalendarConfigDetail.OrderBy(i => i.NUM).ToList();
                            //获取起始班组
                            T_FM_DEPARTMENT_CALENDAR_CONFIG_TEAM fristTeam = groupUnits.FirstOrDefault()?.FirstOrDefault();

                            //获取起始班次
                            T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL firstClass = orderClass.FirstOrDefault();

                            //循环初始时间数据和结束时间的日期
                            BasePageFilter pageFilter = new BasePageFilter(1, sh.CYCLE);
                            // This asks for page 1 with CYCLE rows, newest date first. The result
                            // is the last CYCLE schedules the first team received from this
                            // configuration before CURR_TIME.
                            pageFilter.OrgId = filter.OrgId;
                            pageFilter.Order = DbOrder.Desc;
                            pageFilter.Sort = nameof(T_FM_DEPARTMENT_SCHEDULING.DATE_TIME);
                            var Scheduling = GetOrderPageEntities<T_FM_DEPARTMENT_SCHEDULING>(s =>
                                   s.DEPARTMENT_CALENDAR_CONFIG_ID == sh.ID &&
                                   s.DATE_TIME < sh.CURR_TIME &&
                                   s.TEAM_ID == fristTeam.TEAM_ID,
                                   pageFilter
                                   );

                           // Generation stops at whichever comes first, the horizon or the
                           // configuration's own END_TIME.
                           var endTiem = perEndDay > sh.END_TIME ? sh.END_TIME : perEndDay;

                           // teamNum counts how many days into the current shift the first team
                           // group is; classNum counts how many shifts the rotation has moved
                           // past.
                           var teamNum = 0;
                           var classNum = 0;
                           // Without history, this value is replaced by nothing and both counters
                           // stay 0, so the rotation starts at the first shift.
                           Guid lastClassId = firstClass.ID;

                            // The history rebuilds the counters. The newest row fixes the shift
                            // and its position in NUM order. Each earlier row with the same
                            // CLASS_ID adds a day, stopping at the first change.
                            if (Scheduling != null && Scheduling.Data.Any())
                            {
                                var nowData = Scheduling.Data.ToList();
                                for (int i = 0; i < nowData.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        // CLASS_ID is cast from a nullable value, so a history row
                                        // without a class throws, and the catch discards this
                                        // configuration.
                                        lastClassId = (Guid)nowData[i].CLASS_ID;
                                        var nowClass = sh.Nav_DepartmentCalendarConfigDetail.FirstOrDefault(i => i.CLASS_ID == lastClassId);
                                        // classNum becomes the number of shifts ranked before the
                                        // newest one. Example: with shifts numbered 1, 2, 3 and
                                        // the newest row on shift 3, classNum is 2.
                                        classNum += sh.Nav_DepartmentCalendarConfigDetail.Count(i => i.NUM < nowClass.NUM);
                                        teamNum++;

                                    }
                                    else
                                    {
                                        // Rows are ordered newest first, so this loop counts only
                                        // the current unbroken run of the same shift.
                                        if (lastClassId == nowData[i].CLASS_ID)
                                            teamNum++;
                                        else
                                            break;
                                    }
                                }
                            }

                            // addTeam is the rotation position in days and allTeam is a full
                            // rotation. Example: 3 shifts and CYCLE 2 give allTeam 6; a history of
                            // shift 3 on the last two days gives 2*2+2 = 6, so the reset below
                            // starts the rotation again.
                            var addTeam = classNum * sh.CYCLE + teamNum;
                            //要总班组数量
                            var allTeam = orderClass.Count * sh.CYCLE;


                            // 从开始日期循环到结束日期, 并且应该从当前时间开始计算日历. 当前时间取DateTime类型.Date属性(转成date类型, 去掉时间部分).
                            for (DateTime date = sh.CURR_TIME.Date; date <= endTiem; date = date.AddDays(1))
                            {
                                #region 判断是否上班
                                // A day counts as a working day unless the weekday flag or a
                                // holiday entry turns it off.
                                bool work = true;

                                //获取当前日期是周几
                                var calendarWeek = sh.Nav_Calendar.Nav_Holiday;
                                // DayOfWeek formatted with "d" is its number with Sunday as 0,
                                // which matches the order of the weeks array.
                                var nowWeek = weeks[Convert.ToInt32(date.DayOfWeek.ToString("d"))];
                                switch (nowWeek)
                                {
                                    case "星期一":
                                        work = calendarWeek.MON;
                                        break;
                                    case "星期二":
                                        work = calendarWeek.TUES;
                                        break;
                                    case "星期三":
                                        work = calendarWeek.WED;
                                        break;
                                    case "星期四":
                                        work = calendarWeek.THUR;
                                        break;
                                    case "星期五":
                                        work = calendarWeek.FRI;
                                        break;
                                    case "星期六":
                                        work = calendarWeek.SAT;
                                        break;
                                    case "星期日":
                                        work = calendarWeek.SUN;
                                        break;
                                }

                                //假期日历
                                var calendar = sh.Nav_Calendar.Nav_Holiday.Nav_HolidayDetails;
                                // A holiday entry covering the date, compared by date only, can
                                // only turn the day off. An entry with WORK true leaves the
                                // weekday result as it was.
                                foreach (var holiday in calendar)
                                {
                                    if (holiday.START_TIME.Date <= date.Date && holiday.END_TIME.Date >= date.Date)
                                    {
                                        if (!holiday.WORK)
                                            work = false;
                                    }
                                }
                                #endregion

                                // Rows are created only on working days, but teamNum still grows
                                // on every date further down.
                                if (work)
                                {
                                    //第三种情况班次完成一轮和 自己一轮结束时循环
                                    if (addTeam == allTeam)
                                    {
                                        //类第二种情况
                                        addTeam = 0;
                                        // This reset runs when the position equals a full
                                        // rotation, so the walk starts again from the first shift
                                        // with a fresh day count.
                                        classNum = 0;
                                        teamNum = 0;
                                    }

                                    //自动加
                                    if (teamNum == sh.CYCLE)
                                    {
                                        // After CYCLE days on one shift, every team group moves on
                                        // to the next shift and the day count starts again.
                                        classNum++;
                                        teamNum = 0;
                                    }

                                    //谁第一个起始和第二个进行班组
                                    for(int i = 0; i < orderClass.Count; i++)
                                    {
                                        // Team group i takes the shift that sits i places after
                                        // classNum, wrapping around. Example: with 3 shifts and
                                        // classNum 1, groups 0, 1 and 2 get shifts at positions 1,
                                        // 2 and 0. classNum is never wrapped itself; the modulo
                                        // handles it.
                                        int teamClasIndex = (classNum + i) % orderClass.Count;
                                        // If the shift's class is not in classData, nowClass1 is
                                        // null and building the times throws, which discards this
                                        // configuration.
                                        var nowClass1 = classData.FirstOrDefault(i => i.ID == orderClass[teamClasIndex].CLASS_ID);
                                        var date1 = date.ToString("yyyy-MM-dd");


                                        // groupUnits is indexed by shift position. With fewer NUM
                                        // groups than shifts, this throws and the configuration's
                                        // output is discarded.
                                        foreach (var team in groupUnits[i])
                                        {
                                            //初始化人员排班
                                            var shift = new T_FM_DEPARTMENT_SCHEDULING
                                            {
                                                ID = Guid.NewGuid(),
                                                ORG_ID = filter.OrgId,
                                                DEPARTMENT_ID = sh.DEPARTMENT_ID.Value,
                                                DEPARTMENT_CALENDAR_CONFIG_ID = sh.ID,
                                                DATE_TIME = date,
                                                //班次时间是由开始时间和结束时间决定的(班次也要类推)
                                                START_TIME = DateTime.Parse(date1 + " " + nowClass1.Nav_ClassDetail.Min(i => i.STARTTIME).ToString("HH:mm:ss")),
                                                END_TIME = DateTime.Parse(date1 + " " + nowClass1.Nav_ClassDetail.Max(i => i.ENDTIME).ToString("HH:mm:ss")),
                                                CLASS_ID = orderClass[teamClasIndex].CLASS_ID,
                                                TEAM_ID = team.TEAM_ID,
                                                NUM = orderClass[teamClasIndex].NUM,
                                                ENABLE_STATUS = Convert.ToInt32(FMEnableStatusEnum.是)
                                            };
                                            // Shift times are built from the day's date plus the
                                            // earliest start and latest end time of day. An end
                                            // earlier than the start marks an overnight shift.
                                            // Example: 22:00 to 06:00 ends at 06:00 on the next
                                            // day.
                                            if (shift.END_TIME < shift.START_TIME)
                                                shift.END_TIME = shift.END_TIME.AddDays(1);
                                            shiftList.Add(shift);

                                            //班次类型 人员指定部门中相应的这个班组
                                            var classType = classData.FirstOrDefault(i => i.ID == shift.CLASS_ID);
                                            // Member rows are added only when the class is found.
                                            // Team members are de-duplicated by PERSON_ID, so a
                                            // person listed twice in a team gets one detail row
                                            // per schedule.
                                            if (classType != null)
                                            {
                                                //排班的班组人员班次插入
                                                var userData = groupData.Where(i => i.TEAM_ID == shift.TEAM_ID).Distinct(t => t.PERSON_ID).ToList();
                                                foreach (var user in userData)
                                                {
                                                    var shiftDetail = new T_FM_DEPARTMENT_SCHEDULING_DETAIL
                                                    {
                                                        ID = Guid.NewGuid(),
                                                        DEPARTMENT_SCHEDULING_ID = shift.ID,
                                                        PERSON_ID = user.PERSON_ID,
                                                        ORG_ID = filter.OrgId,
                                                    };

                                                    shiftDetailList.Add(shiftDetail);
                                                }
                                            }
                                        }
                                    }
                                }

                                // This runs for rest days too, so non-working dates also use up
                                // the CYCLE count of the current shift.
                                teamNum++;
                                // This is set on every iteration to the day after the range end.
                                // It is what the next run starts from and what the commit writes
                                // back.
                                sh.CURR_TIME = endTiem.AddDays(1);
                            }
                        }
                        catch(Exception e)
                        {
                            // A failure in one configuration is logged, the schedules it built and
                            // its start date are taken back, and processing moves on to the
                            // remaining configurations.
                            Console.WriteLine(e.ToString());
                            shiftList.RemoveRange(shiftCount, shiftList.Count - shiftCount);
                            shiftDetailList.RemoveRange(shiftDetailCount, shiftDetailList.Count - shiftDetailCount);
                            // With the original date restored, the commit writes back an unchanged
                            // CURR_TIME. The configuration then still meets the query's CURR_TIME
                            // condition and is tried again on a later run.
                            sh.CURR_TIME = currTime;
                            continue;
                        }
                    }

                }

                // New schedules, their member rows and the CURR_TIME of every loaded configuration
                // are written in one unit, so the schedules and the advanced start dates are
                // stored together.
                UnifiedCommit(() =>
                {
                    //添加人员日历
                    if (shiftList.Any())
                        BantchAddEntityNoCommit(shiftList);

                    //添加人员日历班员
                    if (shiftDetailList.Any())
                        BantchAddEntityNoCommit(shiftDetailList);

                    //修改日历时间
                    BantchUpdateEntityNoCommit(configData, nameof(T_FM_DEPARTMENT_CALENDAR_CONFIG.CURR_TIME));
                });

                return true;
            });
        }


        /// <summary>
        /// Flattens a department tree depth-first into a flat option list. Each node is added as ID
        /// and NAME before its children, so parents always come before their descendants.
        /// </summary>
        private void GetCascaderOptions(List<ControlNodelModel> options, IEnumerable<TreeNode<T_FM_DEPARTMENT>> nodes)
        {
            foreach (var item in nodes)
            {
                if (item.Children.Any())
                {
                    // Nodes with children are added first and then recursed into, so the output
                    // order follows a pre-order walk.
                    options.Add(new ControlNodelModel { Value = item.Node.ID.ToString(), Label = item.Node.NAME });
                    GetCascaderOptions(options, item.Children);
                }
                else
                {
                    // Leaf nodes add the same kind of entry but have nothing further to visit.
                    options.Add(new ControlNodelModel { Value = item.Node.ID.ToString(), Label = item.Node.NAME });
                }
            }
        }

        #endregion
    }
}
