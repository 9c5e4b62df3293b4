using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.PP;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        private FMCompletionService _bllService => HttpContext.RequestServices.GetRequiredService<FMCompletionService>();
        private FMCompletionService _bllService_department => _bllService;

        [HttpGet, Route("LoadDepartmentCompletionsAsync")]
        public async Task<ActionResult<QueryResult<CompletionRow<CompletionKey<Guid?, string, Guid?>,int, int, int, int, int>>>> LoadDepartmentCompletionsAsync(PageCondition pc,
            [FromQuery] string deparName, [FromQuery] string keyword, [FromQuery] decimal? yearTarget=null, [FromQuery] decimal? monthTarget=null, [FromQuery] string type = null)
        {
            var dbSet1 = _bllService;
            // All completions are loaded into memory once, so each paged row can look up its
            // figures without another query.
            R_FM_DEPARTMENT_COMPLETION[] completions = dbSet1.GetSchedulingCompletions().ToArray();
            var filter = new KeywordFilter(keyword);
            var DepartTemps = await this._bllService_department.Context.GetQueryResult<T_FM_DEPARTMENT, string, Guid?, int, int>(pc, c =>
            {
                
                var cc = c.Select(t => new { ID = t.ID, DEPARTMENT_NAME = t.DEPARTMENT_NAME,PARENT_ID=t.PARENT_ID });
                // The name filter is an exact match, not a substring match.
                if (!string.IsNullOrEmpty(deparName)) cc = cc.Where(ent => ent.DEPARTMENT_NAME==deparName);
                // The keyword is matched against the name followed by its first-letter spelling,
                // so either form of the name can match.
                if (filter != null) cc = cc.Where(ent => filter.Verify(ent.DEPARTMENT_NAME+ PinYinHelper.GetFirstSpell(ent.DEPARTMENT_NAME)));
                return dbSet1.GetDepartments(cc).ToArray();
            });
            // The year, month and type filters run after paging, on the current page only. A page
            // can therefore hold fewer rows than the page size while the pager still counts the
            // unfiltered total.
            var arr = DepartTemps.data.Select(mt =>
            {
                return
                    completions.GetCompletion(mt.Key.ID)
                    .GetResult(mt.Key.DEPARTMENT_NAME, mt.Key.PARENT_ID);
            }).Where(t => (!yearTarget.HasValue || yearTarget.Value == t.YEAR_TARGET)
                         && (!monthTarget.HasValue || monthTarget.Value == t.MONTH_TARGET)
                         && (string.IsNullOrEmpty(type) || type == t.TYPE));
            return new QueryResult<CompletionRow<CompletionKey<Guid?, string, Guid?>, int, int, int, int, int>>(DepartTemps.pager, arr.ToArray());
        }
        [HttpGet, Route("LoadClassTeamCompletionsAsync")]
        public async Task<ActionResult<QueryResult<CompletionRow<ClassTeamCompletionKey<Guid, string, Guid?>, int, int, int, int, int>>>> LoadClassTeamCompletionsAsync(PageCondition pc,
           [FromQuery] string TEAM_NAMESHORT, [FromQuery] string teamName, [FromQuery] decimal? yearTarget = null, [FromQuery] decimal? monthTarget = null)
        {
            var dbSet1 = _bllService;
            R_FM_CLAZZ_TEAM_COMPLETION[] completions = dbSet1.GetTeamCompletions().ToArray();
            var TeamTemps = await this._bllService.Context.GetQueryResult<T_FM_TEAM, string,string ,Guid?, int, int>(pc, c =>
            {
                // 101 selects class teams; LoadTeamCompletionsAsync uses 102 for teams.
                var cc = c.Where(t=>t.TYPE== 101).Select(t => new { ID = t.ID, TEAM_NAME = t.TEAM_NAME,TEAM_NAMESHORT =t.TEAM_NAMESHORT,DEPARTMENT_ID=t.DEPARTMENT_ID});
                if (!string.IsNullOrEmpty(TEAM_NAMESHORT)) cc = cc.Where(ent => ent.TEAM_NAMESHORT == TEAM_NAMESHORT);
                if (!string.IsNullOrEmpty(teamName)) cc = cc.Where(ent => ent.TEAM_NAME == teamName);
                return dbSet1.GetClassTeams(cc).ToArray();
            });
            // As with departments, the target filters apply only after paging, so pager totals
            // ignore them.
            var arr = TeamTemps.data.Select(mt =>
            {
                return
                    completions.GetTeamCompletion(mt.Key.ID)
                    .GetResult(mt.Key.TEAM_NAME, mt.Key.DEPARTMENT_ID);
            }).Where(t => (!yearTarget.HasValue || yearTarget.Value == t.YEAR_TARGET)
                         && (!monthTarget.HasValue || monthTarget.Value == t.MONTH_TARGET));
            return new QueryResult<CompletionRow<ClassTeamCompletionKey<Guid, string, Guid?>, int, int, int, int, int>>(TeamTemps.pager, arr.ToArray());
        }
        [HttpGet, Route("LoadTeamCompletionsAsync")]
        public async Task<ActionResult<QueryResult<CompletionRow<CompletionKey<Guid?, string, Guid?>, int, int, int, int, int>>>> LoadTeamCompletionsAsync(PageCondition pc, 
            [FromQuery] string TEAM_NAMESHORT, [FromQuery] string teamName, [FromQuery] decimal? yearTarget=null, [FromQuery] decimal? monthTarget=null)
        {
            var dbSet1 = _bllService;
            R_FM_TEAM_COMPLETION[] completions = dbSet1.GetTeamCompletions().ToArray();
            var TeamTemps = await this._bllService.Context.GetQueryResult<T_FM_TEAM, string, string,Guid?, int, int>(pc, c =>
            {
                var cc = c.Where(t=>t.TYPE==102).Select(t => new { ID = t.ID, TEAM_NAME = t.TEAM_NAME,TEAM_NAMESHORT=t.TEAM_NAMESHORT,DEPARTMENT_ID=t.DEPARTMENT_ID  });
                if (!string.IsNullOrEmpty(TEAM_NAMESHORT)) cc = cc.Where(ent => ent.TEAM_NAMESHORT==TEAM_NAMESHORT);
                if (!string.IsNullOrEmpty(teamName)) cc = cc.Where(ent => ent.TEAM_NAME ==teamName);
                return dbSet1.GetTeams(cc).ToArray();
            });
            // As with departments, the target filters apply only after paging, so pager totals
            // ignore them.
            var arr = TeamTemps.data.Select(mt =>
            {
                return
                    completions.GetTeamCompletion(mt.Key.ID)
                    .GetResult(mt.Key.TEAM_NAME,mt.Key.DEPARTMENT_ID  );
            }).Where(t => (!yearTarget.HasValue || yearTarget.Value == t.YEAR_TARGET)
                         && (!monthTarget.HasValue || monthTarget.Value == t.MONTH_TARGET));
            return new QueryResult<CompletionRow<CompletionKey<Guid?, string, Guid?>, int, int, int, int, int>>(TeamTemps.pager, arr.ToArray());
        }
        /// <summary>
        /// 保存部门目标
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        [HttpPost, Route("SaveDeparCompletionsAsync")]
        public async Task<ActionResult<T_FM_DEPARTMENT_COMPLETION[]>> SaveDeparCompletionsAsync([FromBody] T_FM_DEPARTMENT_COMPLETION[] dc)
        {
            var dbSet1 = _bllService;
            var startTime = DateTime.Now;
            // A null body is treated as an empty array. Each submitted row is copied into a new
            // entity with a fresh ID, so client-sent IDs and timestamps are never kept; only
            // DEPARTMENT_ID, the two targets and TYPE come from the request.
            var completions = (dc == null ? new T_FM_DEPARTMENT_COMPLETION[] { } : dc.ToArray()).Select(t =>
            {
                return new T_FM_DEPARTMENT_COMPLETION
                {
                    ID = Guid.NewGuid(),
                    DELETED = EntityBase.DELETED_NORMAL_NORMAL,
                    CREATE_TIME = DateTime.Now,
                    MODIFY_TIME = DateTime.Now,
                    TARGET_TYPE = 201,
                    DEPARTMENT_ID = t.DEPARTMENT_ID,
                    YEAR_TARGET = t.YEAR_TARGET,
                    MONTH_TARGET = t.MONTH_TARGET,
                    TYPE = t.TYPE
                };
            }).ToList();
            // Runs inside UpdateCache, so the delete and the batch insert are staged without a
            // commit and take effect together with the cache refresh. Every stored department
            // target (TARGET_TYPE 201) is removed, not only the submitted departments; the
            // statistics rows of the table stay.
            void replaceCompletions()
            {
                 dbSet1.DeleteEntityNoCommit<T_FM_DEPARTMENT_COMPLETION>(t => t.TARGET_TYPE == 201);
                // An empty or null body still clears all department targets; it just inserts
                // nothing afterwards.
                if (completions.Any() && completions.Count > 0)
                    dbSet1.BantchAddEntityNoCommit(completions);
            }
            var _bllService_FM_CACHE = this.HttpContext.RequestServices.GetService(typeof(FM_CACHE)) as FM_CACHE;
            // The cache predicate t => true and replaceCompletions are passed together so the
            // store and the shared cache are refreshed in one call.
            await dbSet1.UpdateCache(_bllService_FM_CACHE, t => true, replaceCompletions);
            // Returns the rows as saved, with their new server-side IDs.
            return completions.ToArray();   
        }
        /// <summary>
        /// 保存班组目标
        /// </summary>
        /// <param name="tc"></param>
        /// <returns></returns>
        [HttpPost, Route("SaveClassTeamCompletionsAsync")]
        public async Task<ActionResult<T_FM_CLAZZ_TEAM_COMPLETION[]>> SaveClassTeamCompletionsAsync([FromBody] T_FM_CLAZZ_TEAM_COMPLETION[] tc)
        {
            var dbSet1 = _bllService;
            var startTime = DateTime.Now;
            // TYPE is not copied for class teams, unlike the department save.
            var completions = (tc == null ? new T_FM_CLAZZ_TEAM_COMPLETION[] { } : tc.ToArray()).Select(t =>
            {
                return new T_FM_CLAZZ_TEAM_COMPLETION
                {
                    ID = Guid.NewGuid(),
                    DELETED = EntityBase.DELETED_NORMAL_NORMAL,
                    CREATE_TIME = DateTime.Now,
                    MODIFY_TIME = DateTime.Now,
                    TARGET_TYPE = 202,
                    CLASS_TEAM_ID = t.CLASS_TEAM_ID,
                    YEAR_TARGET = t.YEAR_TARGET,
                    MONTH_TARGET = t.MONTH_TARGET,
                };
            }).ToArray();
            // Same replace-all rule as for departments: all class team targets are deleted, then
            // the submitted set is added without a commit.
            void replaceCompletions()
            {
                _bllService.DeleteEntityNoCommit<T_FM_CLAZZ_TEAM_COMPLETION>(t => true);
                if (completions.Any() && completions.Count() > 0)
                    _bllService.BantchAddEntityNoCommit(completions);
            }
            var _bllService_FM_CACHE = this.HttpContext.RequestServices.GetService(typeof(FM_CACHE)) as FM_CACHE;
            await dbSet1.UpdateCache(_bllService_FM_CACHE, t => true, replaceCompletions);
            return completions;
        }
        /// <summary>
        /// 保存小组目标
        /// </summary>
        /// <param name="tc"></param>
        /// <returns></returns>
        [HttpPost, Route("SaveTeamCompletionsAsync")]
        public async Task<ActionResult<T_FM_TEAM_COMPLETION[]>> SaveTeamCompletionsAsync([FromBody] T_FM_TEAM_COMPLETION[] tc)
        {
            var dbSet1 = _bllService;
            var startTime = DateTime.Now;
            var completions = (tc == null ? new T_FM_TEAM_COMPLETION[] { } : tc.ToArray()).Select(t =>
            {
                return new T_FM_TEAM_COMPLETION
                {
                    ID = Guid.NewGuid(),
                    DELETED = EntityBase.DELETED_NORMAL_NORMAL,
                    CREATE_TIME = DateTime.Now,
                    MODIFY_TIME = DateTime.Now,
                    TARGET_TYPE = 203,
                    TEAM_ID = t.TEAM_ID,
                    YEAR_TARGET = t.YEAR_TARGET,
                    MONTH_TARGET = t.MONTH_TARGET,
                };
            }).ToArray();
            // Same replace-all rule: every team target is deleted before the submitted set is
            // added.
            void replaceCompletions()
            {
                _bllService.DeleteEntityNoCommit<T_FM_TEAM_COMPLETION>(t => true);
                if (completions.Any() && completions.Count() > 0)
                    _bllService.BantchAddEntityNoCommit(completions);
            }
            var _bllService_FM_CACHE = this.HttpContext.RequestServices.GetService(typeof(FM_CACHE)) as FM_CACHE;
            await dbSet1.UpdateCache(_bllService_FM_CACHE, t => true, replaceCompletions);
            return completions;
        }


    }
}
