using Microsoft.EntityFrameworkCore;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;

namespace NORNEZA.WebApi.Models
{
    public static class QueryResultExtensions
    {
        /// <summary>
        /// One page of the rows that the query makes of a table. The table is read first, so the
        /// query may call any method; the type arguments after the entity are the types of the
        /// query's columns, which the page does not need.
        /// </summary>
        public static async Task<QueryResult<QueryRow<TEntity>>> GetQueryResult<TEntity, T1, T2, T3, T4>(this MigrationContext context, PageCondition pc, Func<IQueryable<TEntity>, QueryRow<TEntity>[]> query) where TEntity : EntityBase
        {
            var rows = query((await context.Set<TEntity>().AsNoTracking().ToListAsync()).AsQueryable());
            var pager = new PageCondition { PageIndex = pc.PageIndex, PageSize = pc.PageSize, Total = rows.Length };
            return new QueryResult<QueryRow<TEntity>>(pager, rows.Skip((pc.PageIndex - 1) * pc.PageSize).Take(pc.PageSize).ToArray());
        }

        public static Task<QueryResult<QueryRow<TEntity>>> GetQueryResult<TEntity, T1, T2, T3, T4, T5>(this MigrationContext context, PageCondition pc, Func<IQueryable<TEntity>, QueryRow<TEntity>[]> query) where TEntity : EntityBase
        {
            return context.GetQueryResult<TEntity, T1, T2, T3, T4>(pc, query);
        }
    }
}
