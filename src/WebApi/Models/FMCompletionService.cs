using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;
using NORNEZA.MS.Domain.Entities.PP;

namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// Reads and saves the completion targets of departments, class teams and teams, with the form
    /// counts that the completion statistics store in T_FM_DEPARTMENT_COMPLETION.
    /// </summary>
    public class FMCompletionService
    {
        private readonly FM_CACHE cache;

        public FMCompletionService(MigrationContext context, FM_CACHE cache)
        {
            Context = context;
            this.cache = cache;
        }

        public MigrationContext Context { get; }

        /// <summary>Each department with a target (TARGET_TYPE 201) or with counts as a department or workshop.</summary>
        public IEnumerable<R_FM_DEPARTMENT_COMPLETION> GetSchedulingCompletions()
        {
            var targets = Targets<T_FM_DEPARTMENT_COMPLETION>(t => t.TARGET_TYPE == 201)
                .Select(t => (t.DEPARTMENT_ID, t.YEAR_TARGET, t.MONTH_TARGET, t.TYPE));
            return Completions<R_FM_DEPARTMENT_COMPLETION>(targets, c => new[] { c.DEPARTMENT_ID, c.SHOP_DEPARTMENT_ID });
        }

        /// <summary>Each class team and team with a target or with counts.</summary>
        public IEnumerable<R_FM_TEAM_COMPLETION> GetTeamCompletions()
        {
            var targets = Targets<T_FM_CLAZZ_TEAM_COMPLETION>(t => true).Select(t => (t.CLASS_TEAM_ID, t.YEAR_TARGET, t.MONTH_TARGET, (string)null))
                .Concat(Targets<T_FM_TEAM_COMPLETION>(t => true).Select(t => (t.TEAM_ID, t.YEAR_TARGET, t.MONTH_TARGET, (string)null)));
            return Completions<R_FM_TEAM_COMPLETION>(targets, c => new[] { c.TEAM_ID });
        }

        public IEnumerable<QueryRow<T_FM_DEPARTMENT>> GetDepartments<T>(IQueryable<T> rows)
        {
            return Rows<T, T_FM_DEPARTMENT>(rows);
        }

        public IEnumerable<QueryRow<T_FM_TEAM>> GetClassTeams<T>(IQueryable<T> rows)
        {
            return Rows<T, T_FM_TEAM>(rows);
        }

        public IEnumerable<QueryRow<T_FM_TEAM>> GetTeams<T>(IQueryable<T> rows)
        {
            return Rows<T, T_FM_TEAM>(rows);
        }

        public void DeleteEntityNoCommit<T>(Expression<Func<T, bool>> expression) where T : EntityBase
        {
            Context.Set<T>().Where(expression).ExecuteDelete();
        }

        public void BantchAddEntityNoCommit<T>(IEnumerable<T> entities) where T : EntityBase
        {
            Context.Set<T>().AddRange(entities);
        }

        /// <summary>
        /// Runs the staged writes and saves them in one transaction, then drops the cached entries
        /// whose names match.
        /// </summary>
        public async Task UpdateCache(FM_CACHE cache, Func<string, bool> entries, Action replace)
        {
            using (var transaction = await Context.Database.BeginTransactionAsync())
            {
                replace();
                await Context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            foreach (var key in cache.Items.Keys.Where(entries))
                cache.Items.TryRemove(key, out _);
        }

        private List<T> Targets<T>(Expression<Func<T, bool>> expression) where T : EntityBase
        {
            return (List<T>)cache.Items.GetOrAdd(typeof(T).Name, _ => Context.Set<T>().AsNoTracking().Where(expression).ToList());
        }

        /// <summary>One completion per ID with a target or counts; the counts are summed over the stored form counts (TARGET_TYPE 0) that name the ID.</summary>
        private IEnumerable<T> Completions<T>(IEnumerable<(Guid? id, decimal? year, decimal? month, string type)> targets, Func<T_FM_DEPARTMENT_COMPLETION, Guid?[]> ids) where T : R_FM_DEPARTMENT_COMPLETION, new()
        {
            var counts = Context.Set<T_FM_DEPARTMENT_COMPLETION>().AsNoTracking().Where(c => c.TARGET_TYPE == 0).ToList()
                .SelectMany(c => ids(c).Where(id => id != null).Select(id => (id: id.Value, c))).ToList();
            var targetList = targets.Where(t => t.id != null).ToList();
            return targetList.Select(t => t.id.Value).Concat(counts.Select(c => c.id)).Distinct().Select(id =>
            {
                var target = targetList.LastOrDefault(t => t.id == id);
                var own = counts.Where(c => c.id == id).Select(c => c.c).ToList();
                return new T
                {
                    ID = id,
                    YEAR_TARGET = target.year,
                    MONTH_TARGET = target.month,
                    TYPE = target.type,
                    TOTAL_COUNT = own.Sum(c => c.TOTAL_COUNT),
                    WAITTING_COUNT = own.Sum(c => c.WAITTING_COUNT),
                    FINISH_COUNT = own.Sum(c => c.FINISH_COUNT),
                    ONTIME_COUNT = own.Sum(c => c.ONTIME_COUNT),
                    OVERTIME_COUNT = own.Sum(c => c.OVERTIME_COUNT)
                };
            });
        }

        /// <summary>The rows of a query as rows of the table they come from (matched by column name).</summary>
        private static IEnumerable<QueryRow<TEntity>> Rows<T, TEntity>(IQueryable<T> rows)
        {
            return rows.AsEnumerable().Select(r => new QueryRow<TEntity> { Key = JsonSerializer.Deserialize<TEntity>(JsonSerializer.Serialize(r)) });
        }
    }
}
