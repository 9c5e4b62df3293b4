/*
 * Records post-setting progress for the chosen org chart nodes and hands them setting tasks. The
 * passed IDs, or every node when "0" is among them, are filtered so top-level nodes are dropped.
 * Each remaining node gets an uncompleted completion record. Only team nodes also get a standard
 * post total. The records and FmHomePageUtil.AddTask, given SaveAPP, run inside one UnifiedCommit.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.IServices;
using NORNEZA.Utility;
using NORNEZA.BaseData.Services;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.MS.Domain.Entities;
using System;
using System.Linq.Expressions;
using NORNEZA.WebApi.Models;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
	public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
	{
		/// <summary>
		/// 推送定岗任务给组织
		/// </summary>
		/// <returns></returns>
		[Route("CertainOrgPos")]
		[HttpPost]
		public bool CertainOrgPos(List<string> ids)
		{
			try
			{
				// The ID "0" selects every node and ignores the rest of the list.
				bool isAll = ids.Any(t => t == "0");

				KeywordFilter filter = new KeywordFilter(GetOrgId());
				var chartList = GetEntities<T_FM_ORG_CHART>(t => true, filter).ToList();

				//统计定岗信息
				List<T_FM_DEPARTMENT_COMPLETION> completions = new List<T_FM_DEPARTMENT_COMPLETION>();
				foreach (var t in chartList)
				{
					Guid rid = t.CHART_TYPE;
					// First throws if the chart type is missing; the catch below rewraps it.
					var chartType = GetEntities<T_FM_CHART_TYPE>(r => r.ID == rid, filter).First();
					if (chartType.TYPE == 30)//顶级组织
					{
						continue;
					}

					if (!isAll && !ids.Contains(t.ID.ToString()))
					{
						continue;
					}

					T_FM_DEPARTMENT_COMPLETION re = new T_FM_DEPARTMENT_COMPLETION();

					re.CHART_ID = t.ID;
					re.STD_POST_SETTING_STATUS = (int)STD_POST_SETTING_STATUS_ENUM.UNCOMPLETED;
					re.TEAM_SETTING_STATUS = (int)TEAM_SETTING_STATUS_ENUM.UNCOMPLETED;
					re.TEAM_SETTING_COUNT = 0;

					// Non-team nodes still get a record, with a post total of 0.
					if (chartType.TYPE != 40)//只对班组进行定员定岗统计
					{
						re.STD_POST_TOTAL_COUNT = 0;
						completions.Add(re);
						continue;
					}

						// Sum over int? skips nulls and yields 0 for no rows, so Value is safe:
						// NUM values 2, null and 3 give 5.
						int? modelCount = GetEntities<T_FM_STANDARD_POST>(r => r.ORG_CHART_ID == t.ID && r.TYPE == Convert.ToInt32(ESTIMATED_TYPE_ENUM.ACCURATE), filter).ToList().Sum(r => (r.NUM));
						re.STD_POST_TOTAL_COUNT = modelCount.Value;

					completions.Add(re);
				}

				UnifiedCommit(() =>
				{
					BantchAddEntityNoCommit<T_FM_DEPARTMENT_COMPLETION>(completions);
					FmHomePageUtil.AddTask(ids, this.SaveAPP, chartList);
				});
			}
			catch (Exception ex)
			{ 
				// Only the text of the original exception is kept, not the exception itself.
				throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message + ",[StackTrace]" + ex.StackTrace);
			}
			return true;
		}

		/// <summary>
		/// Stages a task of the app's home page; it is saved with the work that hands it on.
		/// </summary>
		private void SaveAPP(T_FM_NOTIFICATION_TASK task)
		{
			// This only stages the task and does not commit it.
			AddEntityNoCommit(task);
		}

	} 
}
