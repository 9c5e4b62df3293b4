/*
 * Starts every meeting that is due by now and sets up its minutes. A POST action loads meetings
 * that have not begun, are approved or have had attendees informed, and start earlier today. For
 * each one it marks the meeting begun and builds a draft minutes record with rows copied from the
 * agenda's content and handling-item templates. It also makes attendee and leave rows, preview
 * rows and a to-do for the recorder, and it collects pending print tasks to close. Everything goes
 * into lists that are written together in one UnifiedCommit. After that the number of rows written
 * is logged against the sync task named by the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 会议计划控制器
    /// </summary>
    public partial class SCController : AuthorizeApiController<T_SC_MT_PLAN_SET>
    {

        #region 会议


     
        /// <summary>
        /// Called with filter.Keyword as the ID of a T_FM_SYNC_TASK, filter.Parameter1 as an
        /// optional time to run as, and filter.OrgId for the sync log; the action returns true
        /// whether or not any meeting was due.
        /// </summary>
        [HttpPost, Route("MeetingBegin")]
        public JsonActionResult<bool> MeetingBegin([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                //时间
                DateTime dtNow = DateTime.Now;
                 
                // Parameter1 lets a caller process meetings as of another moment; an empty value
                // keeps the current time.
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    // A value that Convert.ToDateTime cannot parse is swallowed here, so the run
                    // quietly falls back to the current time rather than failing.
                    try
                    {
                        dtNow = Convert.ToDateTime(filter.Parameter1);
                    }
                    catch
                    {
                    }
                }

                // Only meetings whose BEGIN_TIME falls on dtNow's calendar day and not after dtNow
                // qualify. If dtNow is 10:00, a meeting at 09:30 today is picked, one at 10:30
                // waits for a later call, and one left unstarted from an earlier day is never
                // picked. The include path loads agenda contents, their named templates, template
                // contents and handling items for the loops below.
                var listMeeting = GetEntities<T_SC_MT_MEETING>(e => e.ISBEGIN == false && ((int)e.STATUS == (int)OperatingOptions.Approval || (int)e.STATUS==(int)OperatingOptions.MensAlreadyInformed) && e.BEGIN_TIME.HasValue && e.BEGIN_TIME.Value.Date == dtNow.Date && e.BEGIN_TIME <= dtNow && e.IS_DELETED == false && e.ISCANCEL==false, null, new[] {
                    "Nav_ListMeetingContent.Nav_ContentName.Nav_ListContent.Nav_ListContentDeal",
                });
                // With nothing due, the action returns before the sync task is touched or any sync
                // log is written.
                if (listMeeting == null || !listMeeting.Any())
                {
                    return true;
                }
                var listTask = new List<T_FM_NOTIFICATION_TASK>();
                 
                var listMeetMinutes = new List<T_SC_MT_MEETING_MINUTES>();

                var listAllChange = new List<T_SC_MT_MEETING_PALL>();
              
                var listMeetMinutesPreview = new List<T_SC_MT_MINUTES_PREVIEW>();


                    //结果封装暂时存储（批量存数据库）
                    var dtImport = DateTime.Now;
                    // Kept as an int because the task query below compares NOTICE_STATUS with an
                    // int.
                    int NoticeNotDeal = (int)FMNoticeStatusEnum.NoticeNotDeal;
                    var listTaskEnd = new List<T_FM_NOTIFICATION_TASK>();
                    var listJoin = new List<T_SC_MT_MEETING_PJOIN>();
                    var listAskLevel = new List<T_SC_MT_MEETING_PASKFORLEAVE>();
                    //纪要内容
                    var listMinutesContent = new List<T_SC_MT_MEETING_MINUTES_CONTENT>();
                    //纪要内容处理项
                    var listMinutesContentDeal = new List<T_SC_MT_MEETING_MINUTES_CONTENT_DEAL>();

                    //遍历所有会议
                    foreach (var item in listMeeting)
                    {
                        // The query only reads meetings with ISBEGIN false, so once this flag is
                        // saved the meeting is not started twice.
                        item.ISBEGIN = true;

                        // One draft minutes per meeting; its new ID is the parent key for the
                        // content, handling, attendee, leave and preview rows and the to-do's
                        // source data.
                        var operMinutes = new T_SC_MT_MEETING_MINUTES();
                        operMinutes.MEETINGTYPE = item.MEETINGTYPE;
                        operMinutes.ID = Guid.NewGuid();
                        operMinutes.MEETING_ID = item.ID;
                        operMinutes.STATUS = PFStandardStatus.SaveDraft;
                        // USER_ID_RECORDER is nullable (the to-do call reads .Value), so
                        // CREATER_ID may be empty when no recorder is set.
                        operMinutes.CREATER_ID = item.USER_ID_RECORDER;
                        operMinutes.CREATE_TIME = dtImport;
                        operMinutes.ORG_ID = item.ORG_ID;
                        operMinutes.DEPARTMENT_ID = item.DEPARTMENT_ID;
                        listMeetMinutes.Add(operMinutes);



                        // Each template content under an agenda entry becomes one minutes content
                        // row, and each of its handling items becomes one handling row. For
                        // example, two contents with three handling items each give 2 content rows
                        // and 6 handling rows.
                        foreach (var contents in item.Nav_ListMeetingContent)
                        {
                            if (contents.Nav_ContentName.Nav_ListContent == null || !contents.Nav_ContentName.Nav_ListContent.Any())
                            {
                                continue;
                            }
                            foreach (var itemcontent in contents.Nav_ContentName.Nav_ListContent)
                            {
                                var contentsMinutes = new T_SC_MT_MEETING_MINUTES_CONTENT();
                                contentsMinutes.ID = Guid.NewGuid();
                                contentsMinutes.ORG_ID = item.ORG_ID;
                                contentsMinutes.MEETING_MINUTES_ID = operMinutes.ID;
                                contentsMinutes.CONTENT_ID = itemcontent.ID;
                                contentsMinutes.CREATER_ID = item.USER_ID_RECORDER;
                                contentsMinutes.CREATE_TIME = dtImport;
                                listMinutesContent.Add(contentsMinutes);

                                if (itemcontent.Nav_ListContentDeal == null || !itemcontent.Nav_ListContentDeal.Any())
                                {
                                    continue;
                                }

                                foreach (var itemContentDeal in itemcontent.Nav_ListContentDeal)
                                {
                                    var contentDeal = new T_SC_MT_MEETING_MINUTES_CONTENT_DEAL();
                                    contentDeal.ID = Guid.NewGuid();
                                    contentDeal.ORG_ID = item.ORG_ID;
                                    // CONTENT_ID links to the new minutes content row, while
                                    // CONTENT_DEAL_ID keeps the template handling item it was
                                    // copied from.
                                    contentDeal.CONTENT_ID = contentsMinutes.ID;
                                    contentDeal.CONTENT_DEAL_ID = itemContentDeal.ID;
                                    // Handling rows start unchecked with zero points.
                                    contentDeal.ISCHECK = false;
                                    contentDeal.GETPOINT = 0;
                                    contentDeal.CREATER_ID = item.USER_ID_RECORDER;
                                    contentDeal.CREATE_TIME = dtImport;

                                    listMinutesContentDeal.Add(contentDeal);
                                }
                            }
                        }

                        //创建一个开始会议兼会议纪要写作待办
                        var dbUser=GetEntity<T_FM_USER>(e=>e.ID== item.USER_ID_RECORDER && e.ENABLE_STATUS== (int)UserStatus.Yes);
             

                        // dbUser is null when the recorder is missing, disabled or unset: the
                        // meeting still begins, only the recorder's to-do is not made.
                        // Meeting types numbered 40 and above open form SC030, and the rest open
                        // SC034.
                        if (dbUser != null)
                        {
                            // The title is the meeting type's description followed by 会议纪要, and
                            // the source data ID is the new minutes ID, so the to-do points at the
                            // draft just built.
                            var taskmodel = NotificationTaskService.InsertUserNoticeTaskModel(
                                 $"{ item.MEETINGTYPE.GetDescription()}会议纪要",operMinutes.ID,operMinutes.ORG_ID, item.USER_ID_RECORDER.Value,dbUser.NAME, DateTime.Now,0,
                                 (int)item.MEETINGTYPE >= 40 ? "SC030" : "SC034",
                                FMTASKTYPE.Meeting);
                            listTask.Add(taskmodel);
                        }

                        //将 此会议相关的参会人记录及预列席记录读取
                        var listPall = GetEntities<T_SC_MT_MEETING_PALL>(e => e.MEETING_ID == item.ID);

                        //获取会议预列席记录
                        var listPreview = GetEntities<T_SC_MT_MEETING_PREVIEW>(e => e.MEETING_ID == item.ID);
                        #region 封装待转换对象
                        if (listPall != null && listPall.Any())
                        {  
                            foreach (var itemAll in listPall)
                            {
                                #region 未反馈的参会结果置为否

                                // A missing reply becomes No and is queued for update. This runs
                                // before the leave and complimentary skip below, so those people's
                                // unanswered replies are saved as No too.
                                if (itemAll.JOINRESULT == null)
                                {
                                    itemAll.JOINRESULT = JoinTaskResult.No;
                                    listAllChange.Add(itemAll);
                                }

                                #endregion


                                #region  拆分并创建参会人记录，请假人记录
                                // People marked HaveLeave or Complimentary get neither an attendee
                                // row nor a leave row.
                                if (itemAll.PERSONNATURE == PersonNature.HaveLeave || itemAll.PERSONNATURE == PersonNature.Complimentary)
                                {
                                    continue;
                                }
                                // Yes and No both yield an attendee row, so people who declined or
                                // never replied are still listed; Askforleave yields a leave row;
                                // any other result yields nothing.
                                switch (itemAll.JOINRESULT)
                                {
                                    case JoinTaskResult.Yes:
                                    case JoinTaskResult.No:
                                        var join = new T_SC_MT_MEETING_PJOIN();
                                        join.ID = Guid.NewGuid();
                                        join.MEETING_MINUTES_ID = operMinutes.ID;
                                        // Participants and Ordinary people become PreviewCubJoin
                                        // when they also appear in the meeting's preview list,
                                        // otherwise Ordinary. PreviewCubJoin stays as it is, and
                                        // any other person type leaves join.PERSONTYPE at its
                                        // default.
                                        if (itemAll.PERSONTYPE == SCMEETINGPERSONTYPE.Participants ||
                                            itemAll.PERSONTYPE == SCMEETINGPERSONTYPE.Ordinary

                                            )
                                        {
                                            if (listPreview != null && listPreview.Any())
                                            {
                                                var userPreview = listPreview.Where(e => e.USER_ID == itemAll.USER_ID);
                                                if (userPreview != null && userPreview.Any())
                                                {
                                                    join.PERSONTYPE = SCMEETINGPERSONTYPE.PreviewCubJoin;
                                                }
                                                else
                                                {
                                                    join.PERSONTYPE = SCMEETINGPERSONTYPE.Ordinary;
                                                }
                                            }
                                            else
                                            {
                                                join.PERSONTYPE = SCMEETINGPERSONTYPE.Ordinary;
                                            }
                                        }
                                        else if (itemAll.PERSONTYPE == SCMEETINGPERSONTYPE.PreviewCubJoin)
                                        {
                                            join.PERSONTYPE = SCMEETINGPERSONTYPE.PreviewCubJoin;
                                        }

                                        join.USER_ID = itemAll.USER_ID;
                                        join.IS_DELETED = false;
                                        join.ORG_ID = itemAll.ORG_ID;

                                        join.ISRECORDRED = false;


                                        listJoin.Add(join);

                                        break;
                                    case JoinTaskResult.Askforleave:

                                        var leave = new T_SC_MT_MEETING_PASKFORLEAVE();
                                        leave.ID = Guid.NewGuid();
                                        leave.MEETING_MINUTES_ID = operMinutes.ID;
                                        // Leave rows are always Ordinary, whatever type the source
                                        // record had.
                                        leave.PERSONTYPE = SCMEETINGPERSONTYPE.Ordinary;
                                        leave.USER_ID = itemAll.USER_ID;
                                        leave.IS_DELETED = false;
                                        leave.ORG_ID = itemAll.ORG_ID;

                                        listAskLevel.Add(leave);
                                        break;
                                }
                                #endregion
                            }
                        }
                        #endregion

                        //找到此会议对应的任务单
                        var listTaskPri = GetEntities<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_FORMCODE == "SC028_SHOWPRINT"
                         && e.SOURCE_DATA_ID == item.ID && e.NOTICE_STATUS == NoticeNotDeal);
                        if (listTaskPri != null && listTaskPri.Any())
                        {
                            listTaskEnd.AddRange(listTaskPri);
                            
                        }

                        #region 预列席记录记入准备（下一步）
                        // Every preview record is copied whether or not that user also got an
                        // attendee row. So a previewed person who replied Yes appears both as a
                        // PreviewCubJoin attendee and as a minutes preview row.
                        if (listPreview != null && listPreview.Any())
                        {
                            foreach (var itemPreview in listPreview)
                            { 
                                //创建纪要预列席记录
                                var minutesPreview = new T_SC_MT_MINUTES_PREVIEW();
                                minutesPreview.ID = Guid.NewGuid();
                                minutesPreview.ORG_ID = itemPreview.ORG_ID;
                                minutesPreview.MEETING_MINUTES_ID = operMinutes.ID;
                                minutesPreview.PERSONTYPE =  SCMEETINGPERSONTYPE.PreviewCubJoin;
                                minutesPreview.USER_ID = itemPreview.USER_ID;
                                minutesPreview.ISRECORDRED=false;
                                listMeetMinutesPreview.Add(minutesPreview);
                            }
                        }
                        #endregion

                    }

                    if (listTaskEnd != null && listTaskEnd.Count>0)
                    {
                        foreach (var itempri in listTaskEnd)
                        {
                            // The closed tasks get the same import timestamp as the new rows.
                            itempri.NOTICE_STATUS = (int)FMNoticeStatusEnum.NoticeAlreadyDeal;
                            itempri.MODIFY_TIME = dtImport;
                        }
                    }

                    //会议开始任务
                    var task = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);

                    if (task != null)
                    {
                        task.UPDATE_SUCCES_TIME = DateTime.Now;
                        // SYNC_PARAM is cleared to an empty string once the run has a success
                        // time.
                        task.SYNC_PARAM = "";
                    }

                    //清楚导航赋值字段
                    foreach (var item in listMeeting)
                    {
                        // Nulls the template navigation on each agenda entry, detaching the loaded
                        // contents and handling items from the meetings before listMeeting is
                        // passed to the batch update.
                        if (item.Nav_ListMeetingContent != null && item.Nav_ListMeetingContent.Any())
                        {
                            foreach (var content in item.Nav_ListMeetingContent)
                            {
                                content.Nav_ContentName = null;
                            }
                        }

                    }
                    // All saves and updates are issued inside one UnifiedCommit block. The minutes
                    // are queued before the rows that carry its ID.
                    UnifiedCommit(() =>
                    {
                        if (listMeeting != null && listMeeting.Any())
                        {
                            BantchUpdateEntityNoCommit(listMeeting);
                        }
                        if (listMeetMinutes != null && listMeetMinutes.Any())
                        {
                            BantchSaveEntityNoCommit(listMeetMinutes);
                        }
                        if (listJoin != null && listJoin.Any())
                        {
                            BantchSaveEntityNoCommit(listJoin);
                        }
                        if (listAskLevel != null && listAskLevel.Any())
                        {
                            BantchSaveEntityNoCommit(listAskLevel);
                        }
                        if (listTask != null && listTask.Any())
                        {
                            BantchSaveEntityNoCommit(listTask);
                        }
                        if (listAllChange != null && listAllChange.Any())
                        {
                            BantchUpdateEntityNoCommit(listAllChange);
                        }
                        if (listTaskEnd!=null && listTaskEnd.Count>0)
                        {
                            BantchUpdateEntityNoCommit(listTaskEnd);
                        }
                        if (listMinutesContent != null && listMinutesContent.Any())
                        {
                            BantchSaveEntityNoCommit(listMinutesContent);
                        }
                        if (listMinutesContentDeal != null && listMinutesContentDeal.Any())
                        {
                            BantchSaveEntityNoCommit(listMinutesContentDeal);
                        }


                        if (listMeetMinutesPreview != null && listMeetMinutesPreview.Count > 0)
                        {
                            BantchSaveEntityNoCommit(listMeetMinutesPreview);
                        }

                        if (task != null)
                        {
                            UpdateEntityNoCommit(task);
                        }
                    });


                    //记录同步数量及记录
                    int count = (listMeetMinutes != null && listMeetMinutes.Any() ? listMeetMinutes.Count : 0) + (listJoin != null && listJoin.Any() ? listJoin.Count : 0) + (listAskLevel != null && listAskLevel.Any() ? listAskLevel.Count : 0) +
                        (listTask != null && listTask.Any() ? listTask.Count : 0) + (listAllChange != null && listAllChange.Any() ? listAllChange.Count : 0) + (listTaskEnd != null && listTaskEnd.Count > 0 ? listTaskEnd.Count : 0) +
                        (listMinutesContent != null && listMinutesContent.Any() ? listMinutesContent.Count : 0) + (listMinutesContentDeal != null && listMinutesContentDeal.Any() ? listMinutesContentDeal.Count : 0) +
                        (listMeetMinutesPreview != null && listMeetMinutesPreview.Any() ? listMeetMinutesPreview.Count : 0);


                    //记录会议状态同步记录
                    SyncLogDetailService.InsertSyncLogDetail(HttpContext.Items, HttpContext.TraceIdentifier,
                     filter.OrgId, count, filter.Parameter1, SyncLogType.Meeting);

                    return true;
             
            });

        }
        #endregion

    }
}
