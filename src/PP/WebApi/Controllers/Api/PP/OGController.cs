using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Services;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities;
using NORNEZA.MS.Domain.Entities.OG;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    [Route("api/PP/OGController")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]

    public class OGController : AuthorizeApiController<BaseData.Domain.Entities.FM.T_FM_BASE_CONFIG>
    {
        private IFMNotificationTaskService NotificationTaskService { get; set; }
        public OGController(IFMNotificationTaskService notificationTaskService)
        {
            NotificationTaskService = notificationTaskService;
        }

        #region 有效期任务
        [HttpPost, Route("OGTask")]
        public JsonActionResult<bool> OGTask([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                CreateReleatedAlert(filter);
                return true;
            });
        }

        /// <summary>
        /// This gathers the agreements, qualification details and staff certificates that expire on
        /// the same calendar day three months from now, or on the days before it that yesterday's
        /// run did not reach. It raises one notice per record for the contractor's responsible
        /// user.
        /// </summary>
        private void CreateReleatedAlert(KeywordFilter filter)
        {
            //查询相关方协议即将到期（3个月）

            BaseFilter agreementFilter = new BaseFilter(filter.GetOrgId());
            BaseFilter qualificationFilter = new BaseFilter(filter.GetOrgId());
            BaseFilter userFilter = new BaseFilter(filter.GetOrgId());

            // These include paths load the contractor and its user, which the message and
            // recipient lines read. Without them the navigation properties are null.
            agreementFilter.Include = new List<string> { nameof(T_OG_RELATED_AGREEMENT.Nav_Related) + "." + nameof(T_OG_RELATED.Nav_User) };
            qualificationFilter.Include = new List<string> { nameof(T_OG_RELATED_QUALIFICATION_DETAIL.Nav_Qualification) + "." + nameof(T_OG_RELATED_QUALIFICATION.Nav_Related) + "." + nameof(T_OG_RELATED.Nav_User), nameof(T_OG_RELATED_QUALIFICATION_DETAIL.Nav_Item) };
            userFilter.Include = new List<string> { nameof(T_OG_RELATED_USER.Nav_Related) + "." + nameof(T_OG_RELATED.Nav_User) };

            DateTime dt = DateTime.Now;
            // AddMonths keeps the day of the month but clamps it to the target month's last day.
            // For example, 30 Nov gives 28 Feb, or 29 Feb in a leap year. Each run therefore takes
            // the days after the one yesterday's run reached, up to compareDay: on 1 Mar it takes
            // 29 May to 1 Jun, and on 30 Nov, after 29 Nov reached 28 Feb, none.
            DateTime compareDay = dt.AddMonths(3);
            DateTime lastCompareDay = dt.AddDays(-1).AddMonths(3);

            //合同/协议
            var relatedAgreementTask = GetEntities<T_OG_RELATED_AGREEMENT>(t => t.END_TIME.Value.Date > lastCompareDay.Date && t.END_TIME.Value.Date <= compareDay.Date, agreementFilter);

            //资质
            var qualificationTask = GetEntities<T_OG_RELATED_QUALIFICATION_DETAIL>(t => t.VALID_PERIOD.Value.Date > lastCompareDay.Date && t.VALID_PERIOD.Value.Date <= compareDay.Date, qualificationFilter);

            //人员信息
            var relatedUserTask = GetEntities<T_OG_RELATED_USER>(t => t.VALIDITY_TIME.Value.Date > lastCompareDay.Date && t.VALIDITY_TIME.Value.Date <= compareDay.Date, userFilter);

            // These four lists are parallel: index i of each one describes the same notice. Every
            // loop must append to all four together to keep them aligned.
            List<string> sendMsgs = new List<string>();
            List<Guid> BUSINESS_IDS = new List<Guid>();
            List<Guid> SEND_USER_IDS = new List<Guid>();
            List<string> SEND_USER_NAMES = new List<string>();

            if (relatedAgreementTask.Any())
            {
                foreach (var item in relatedAgreementTask)
                {
                    // A record whose contractor has no responsible user has no one to notify and
                    // is passed over, before anything is added to the four lists.
                    if (item.Nav_Related.Nav_User == null) continue;
                    sendMsgs.Add("相关方《" + item.Nav_Related.NAME + "》合同/协议表中的" + item.NAME + "将于" + item.END_TIME.Value.ToShortDateString() + "到期，请及时处理！");
                    BUSINESS_IDS.Add(item.ID);
                    SEND_USER_IDS.Add(item.Nav_Related.USER_ID.Value);
                    SEND_USER_NAMES.Add(item.Nav_Related.Nav_User.NAME);
                }
            }

            if (qualificationTask.Any())
            {
                foreach (var item in qualificationTask)
                {
                    if (item.Nav_Qualification.Nav_Related.Nav_User == null) continue;
                    sendMsgs.Add("相关方《" + item.Nav_Qualification.Nav_Related.NAME + "》资质情况表中的" + item.Nav_Item.NAME + "将于" + item.VALID_PERIOD.Value.ToShortDateString() + "到期，请及时处理！");
                    // The business ID is the detail row's ID, not the parent qualification's ID.
                    BUSINESS_IDS.Add(item.ID);
                    SEND_USER_IDS.Add(item.Nav_Qualification.Nav_Related.USER_ID.Value);
                    SEND_USER_NAMES.Add(item.Nav_Qualification.Nav_Related.Nav_User.NAME);
                }
            }

            if (relatedUserTask.Any())
            {
                foreach (var item in relatedUserTask)
                {
                    if (item.Nav_Related.Nav_User == null) continue;
                    sendMsgs.Add("相关方《" + item.Nav_Related.NAME + "》人员信息表中" + item.NAME + "的" + item.CERTIFICATE_NAME + "证书将于" + item.VALIDITY_TIME.Value.ToShortDateString() + "到期，请及时处理！");
                    BUSINESS_IDS.Add(item.ID);
                    SEND_USER_IDS.Add(item.Nav_Related.USER_ID.Value);
                    SEND_USER_NAMES.Add(item.Nav_Related.Nav_User.NAME);
                }
            }

            // The notification service is called only when at least one record matched, so an
            // empty day does nothing.
            if (BUSINESS_IDS.Any())
            {
                // The task starts now and is due at midnight at the start of tomorrow. For
                // example, a run at 15:20 on 3 Mar gives a deadline of 4 Mar 00:00.
                var sendNotices = NotificationTaskService.InsertUserNoticeTaskModels(sendMsgs, BUSINESS_IDS, filter.GetOrgId(), SEND_USER_IDS, SEND_USER_NAMES, DateTime.Now, DateTime.Now.AddDays(1).Date, 2, "PF135");
                // All notice tasks are added inside one commit, so they are saved together.
                UnifiedCommit(() =>
                {
                    if (sendNotices.Any()) BantchAddEntityNoCommit(sendNotices);
                });
            }
        }
        #endregion
    }
}
