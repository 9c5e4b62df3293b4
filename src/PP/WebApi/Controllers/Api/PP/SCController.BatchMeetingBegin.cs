/*
 * Turns pending meeting-start requests into safety meetings and notifies whoever must convene
 * them. One POST call loads every unstarted, undeleted request whose END_IGNORE has not passed the
 * run time, oldest first. For each request it builds a meeting, an optional agenda line and a
 * notice task, marks the request begun, and hands these writes to one commit. Requests of a source
 * type that no branch handles stay pending. After the loop a sync log row records the write count,
 * and the sync task named by the filter keyword is stamped finished when anything was written.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.DataTransferObject.SC;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.MS.Services.SC;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using static NORNEZA.BaseData.Domain.Enums.BASEnum;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class SCController : AuthorizeApiController<T_SC_MT_PLAN_SET>
    { 
        #region 新增会议
        /// <summary>
        /// 同步会议数据
        /// 可执行多次， 一次生成一次会议
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        [HttpPost]
        [Route("batchsynctb")]
        public bool BathBeginMT(KeywordFilter filter)
        {

            // Any exception in the body, including one raised for a single request, ends the whole
            // run in the catch below. Requests committed before that point stay committed, and the
            // sync log is not written.
            try
            {
                // The run time decides which requests are due, and it is also the time stamped on
                // each notice task.
                var dtNow = DateTime.Now;
                //执行时间
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    // A Parameter1 that does not parse as a date is ignored, so the run falls back
                    // to the current time instead of failing.
                    try
                    {
                        dtNow = Convert.ToDateTime(filter.Parameter1);
                    }
                    catch
                    { }
                }
                // ISBEGIN is set once a meeting is made, so this filter keeps a request from
                // producing a second meeting. An END_IGNORE at or before the run time excludes the
                // request. For example, END_IGNORE 08:00 with a run time of 09:00 excludes it,
                // while a null END_IGNORE keeps it.
                var items = this.GetEntities<T_SC_MT_MEETING_BEGIN>(e => !e.IS_DELETED && !e.ISBEGIN && (!e.END_IGNORE.HasValue || e.END_IGNORE.Value > dtNow)).OrderBy(e => e.CREATE_TIME.Value);
                if (items == null || !items.Any())
                {
                    // An empty batch returns before the sync log is written, so a run with nothing
                    // due leaves no log row.
                    return true;
                }
                // count is the records written across the whole run. It goes into the sync log,
                // and the sync task is only marked finished when count is above zero.
                var count = 0;
                // These locals are reused on every pass of the loop. listMTContent is cleared at
                // the start of each pass and only assigned when an agenda name is found.
                T_SC_MT_MEETING entityMT = null;
                List<T_SC_MT_MEETING_CONTENT> listMTContent = null;
                T_FM_NOTIFICATION_TASK taskNotice = null;
                T_FM_USER user = null;
                // Each request is handled and committed on its own. A source type matched by none
                // of the three branches passes through untouched and stays pending.
                foreach (var item in items)
                {
                    // Without this reset, a request whose agenda name is missing would save the
                    // previous request's content list again, still pointing at the earlier
                    // meeting.
                    listMTContent = null;
                    #region 开启会议
                    // A request whose creator has no department is skipped without being marked,
                    // and it is tried again on the next run.
                    if (item.SOURCETYPE == SOURCETYPE.事故调查小组成立会)
                    {
                        // The creator, not a role holder, becomes the meeting's department owner
                        // and the notice recipient.
                        user = this.GetEntity<T_FM_USER>(item.USER_ID, nameof(T_FM_USER.Nav_Department));//查询创建人
                        if (!user.DEPARTMENT_ID.HasValue) continue;
                        entityMT = new T_SC_MT_MEETING();
                        entityMT.ID = Guid.NewGuid();
                        entityMT.MEETINGTYPE = SCMEETINGTYPE.安全会议;
                        entityMT.CREACTTYPE = CREACTTYPEEnum.启动会议;
                        entityMT.DEPARTMENT_ID = user.DEPARTMENT_ID.Value;
                        entityMT.LEVELVALUE = user.Nav_Department.DEPARTMENT_TYPE;
                        entityMT.ORG_ID = item.ORG_ID;
                        entityMT.USER_ID_ORIGINATOR = item.USER_ID;
                        entityMT.STATUS = PFStandardStatus.未编辑;
                        entityMT.PERSCORE = 0;
                        entityMT.IS_DELETED = false;
                        entityMT.CREATE_TIME = DateTime.Now;
                        //意见
                        var content = this.GetEntity<T_SC_MT_CONTENT_NAME>(e => e.NAME == "事故调查小组成立");
                        // When no agenda name matches, the meeting is still created, only without
                        // a content line.
                        if (content != null)
                        {
                            listMTContent = new List<T_SC_MT_MEETING_CONTENT>();
                            listMTContent.Add(new T_SC_MT_MEETING_CONTENT()
                            {
                                ID = Guid.NewGuid(),
                                ORG_ID = item.ORG_ID,
                                MEETING_ID = entityMT.ID,
                                CONTENTNAME_ID = content.ID,
                            });
                        }
                        // The notice is addressed to the creator and linked to the new meeting
                        // through its ID.
                        taskNotice = this.NotificationTaskService.InsertUserNoticeTaskModel("请召开事故调查小组成立会议", entityMT.ID, entityMT.ORG_ID, user.ID, user.NAME, dtNow, 0, "SC032");
                        //更新状态
                        item.RUN_COUNT++;
                        // Setting ISBEGIN and MEETING_ID ties the request to its meeting and,
                        // together with the query filter, stops it being picked up again.
                        item.ISBEGIN = true;
                        item.MODIFY_TIME = DateTime.Now;
                        item.MEETING_ID = entityMT.ID;
                        // The request, notice, meeting and content writes are queued without
                        // commit and passed to one UnifiedCommit call per request. Each request is
                        // therefore saved before the next one is handled.
                        this.UnifiedCommit(() =>
                        {
                            this.UpdateEntityNoCommit<T_SC_MT_MEETING_BEGIN>(item);
                            this.UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(taskNotice);
                            this.UpdateEntityNoCommit(entityMT);
                            if (listMTContent != null && listMTContent.Any()) this.BantchSaveEntityNoCommit(listMTContent);
                        });
                        count += 2 + 2;
                        continue;
                    }
                    #endregion
                    #region 开启会议
                    // Same flow as above, except that a creator without a department raises an
                    // exception that ends the whole run instead of skipping the request.
                    if (item.SOURCETYPE == SOURCETYPE.变化管理)
                    {
                        user = this.GetEntity<T_FM_USER>(item.USER_ID, nameof(T_FM_USER.Nav_Department));//查询创建人
                        entityMT = new T_SC_MT_MEETING();
                        entityMT.ID = Guid.NewGuid();
                        entityMT.MEETINGTYPE = SCMEETINGTYPE.安全会议;
                        entityMT.CREACTTYPE = CREACTTYPEEnum.变更管理会议;
                        if (!user.DEPARTMENT_ID.HasValue)
                        {
                            throw new Exception(this.HttpContext.Request.Path + " 1834 " + user.ID.ToString());
                        }
                        entityMT.DEPARTMENT_ID = user.DEPARTMENT_ID.Value;
                        // When the department navigation did not load, LEVELVALUE keeps its
                        // default value.
                        if (user.Nav_Department != null)
                        {
                            entityMT.LEVELVALUE = user.Nav_Department.DEPARTMENT_TYPE;
                        }
                        entityMT.ORG_ID = item.ORG_ID;
                        entityMT.USER_ID_ORIGINATOR = item.USER_ID;
                        entityMT.STATUS = PFStandardStatus.未编辑;
                        entityMT.PERSCORE = 0;
                        entityMT.IS_DELETED = false;
                        entityMT.CREATE_TIME = DateTime.Now;
                        //意见
                        var content = this.GetEntity<T_SC_MT_CONTENT_NAME>(e => e.NAME == "变化管理讨论");
                        if (content != null)
                        {
                            listMTContent = new List<T_SC_MT_MEETING_CONTENT>();
                            listMTContent.Add(new T_SC_MT_MEETING_CONTENT()
                            {
                                ID = Guid.NewGuid(),
                                ORG_ID = item.ORG_ID,
                                MEETING_ID = entityMT.ID,
                                CONTENTNAME_ID = content.ID,
                            });
                        }
                        taskNotice = this.NotificationTaskService.InsertUserNoticeTaskModel("请召开变化管理讨论会议", entityMT.ID, entityMT.ORG_ID, user.ID, user.NAME, dtNow, 0, "SC032");
                        //更新状态
                        item.RUN_COUNT++;
                        item.ISBEGIN = true;
                        item.MODIFY_TIME = DateTime.Now;
                        item.MEETING_ID = entityMT.ID;
                        this.UnifiedCommit(() =>
                        {
                            this.UpdateEntityNoCommit<T_SC_MT_MEETING_BEGIN>(item);
                            this.UpdateEntityNoCommit(entityMT);
                            if (listMTContent != null && listMTContent.Any()) this.BantchSaveEntityNoCommit(listMTContent);
                            this.UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(taskNotice);
                        });
                        // Example: with the agenda name found this adds 2 + 1 = 3; without it, it
                        // adds 2.
                        count += 2 + (listMTContent != null ? listMTContent.Count : 0);
                        continue;
                    }
                    #endregion
                    #region 开启会议
                    // In this branch the meeting owner and notice recipient is a role holder
                    // rather than the request creator.
                    if (item.SOURCETYPE == SOURCETYPE.安全生产方针)
                    {
                        var userName = string.Empty;
                        var userSafe = this.UserService.GetRoleUser(ref userName, "安环部负责人");
                        // The first role name is tried first, then the second. The ref userName is
                        // filled by the service but not used afterward.
                        if (userSafe == null) userSafe = this.UserService.GetRoleUser(ref userName, "安环部安全员");
                        // With neither role filled, the request is left unmarked and is retried on
                        // each later run.
                        if (userSafe != null)
                        {
                            entityMT = new T_SC_MT_MEETING();
                            entityMT.ID = Guid.NewGuid();
                            entityMT.MEETINGTYPE = SCMEETINGTYPE.安全会议;
                            entityMT.DEPARTMENT_ID = userSafe.DEPARTMENT_ID.Value;
                            // LEVELVALUE is fixed at 0 here instead of being taken from a
                            // department type.
                            entityMT.LEVELVALUE = 0;
                            entityMT.ORG_ID = item.ORG_ID;
                            entityMT.USER_ID_ORIGINATOR = userSafe.ID;
                            entityMT.STATUS = PFStandardStatus.未编辑;
                            entityMT.PERSCORE = 0;
                            entityMT.IS_DELETED = false;
                            entityMT.CREATE_TIME = DateTime.Now;
                            //意见
                            var content = this.GetEntity<T_SC_MT_CONTENT_NAME>(e => e.NAME == "安全生产方针讨论");
                            if (content != null)
                            {
                                listMTContent = new List<T_SC_MT_MEETING_CONTENT>();
                                listMTContent.Add(new T_SC_MT_MEETING_CONTENT()
                                {
                                    ID = Guid.NewGuid(),
                                    ORG_ID = item.ORG_ID,
                                    MEETING_ID = entityMT.ID,
                                    CONTENTNAME_ID = content.ID,
                                });
                            }
                            taskNotice = this.NotificationTaskService.InsertUserNoticeTaskModel("请召开安全生产方针讨论会议", entityMT.ID, entityMT.ORG_ID, userSafe.ID, userSafe.NAME, dtNow, 0, "SC032");
                            //更新状态
                            item.RUN_COUNT++;
                            item.ISBEGIN = true;
                            item.MODIFY_TIME = DateTime.Now;
                            item.MEETING_ID = entityMT.ID;
                            this.UnifiedCommit(() =>
                            {
                                this.UpdateEntityNoCommit<T_SC_MT_MEETING_BEGIN>(item);
                                this.UpdateEntityNoCommit(entityMT);
                                if (listMTContent != null && listMTContent.Any()) this.BantchSaveEntityNoCommit(listMTContent);
                                this.UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(taskNotice);

                            });
                            count += 2 + (listMTContent != null ? listMTContent.Count : 0);
                        }

                        continue;
                    }
                    #endregion
                }
                //更新执行状态
                #region 同步日志
                //入日志
                this.SyncLogDetailService.InsertSyncLogDetail(this.HttpContext.Items, this.HttpContext.TraceIdentifier, filter.OrgId, count, filter.Parameter1, SyncLogType.计划会议处理);
                //更新任务执行状态
                if (count > 0)
                {
                    // filter.Keyword is taken to be the sync task ID. When it names none, only the
                    // sync log records the run.
                    var taskSync = this.GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                    if (taskSync != null)
                    {
                        // A stored parameter is cleared to an empty string, while a null one stays
                        // null.
                        if (taskSync.SYNC_PARAM != null)
                        {
                            taskSync.SYNC_PARAM = "";
                        }
                        // The end time and the last success time get the same moment.
                        taskSync.TASK_END_TIME = DateTime.Now;
                        taskSync.UPDATE_SUCCES_TIME = DateTime.Now;
                    }
                    // The commit runs even when no task was found, and its body then queues
                    // nothing.
                    this.UnifiedCommit(() =>
                    {
                        if (taskSync != null) this.UpdateEntityNoCommit(taskSync);
                    });
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The message is kept, with the original exception inside when a stack trace
                // exists, or with the request path when none does.
                if (!string.IsNullOrEmpty(ex.StackTrace)) throw new Exception("错误日志：[Message]" + ex.Message, ex);
                // This path drops the original exception and keeps only its message together with
                // the request path.
                throw new Exception($"【{this.HttpContext.Request.Path}】错误日志：[Message]" + ex.Message);
            }
            // Every path that completes returns true, so failures surface only as exceptions.
            return true;
        }
        #endregion
    }
}
