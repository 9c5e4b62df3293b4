using System;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.PP.Services.Facade
{
    public static class QueryableExtensions
    {
        /// <summary>The rows that meet the condition where it applies, all rows otherwise.</summary>
        public static IQueryable<T> WhereIF<T>(this IQueryable<T> query, bool apply, Expression<Func<T, bool>> predicate)
        {
            return apply ? query.Where(predicate) : query;
        }
    }
}
