using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// Conditions that rows must all meet; it stands wherever one condition is asked for.
    /// </summary>
    public class ExpressionFilters<T>
    {
        private readonly List<Expression<Func<T, bool>>> expressions = new();

        public void Add(Expression<Func<T, bool>> expression)
        {
            expressions.Add(expression);
        }

        public static implicit operator Expression<Func<T, bool>>(ExpressionFilters<T> filters)
        {
            if (filters == null || filters.expressions.Count == 0)
                return null;
            return filters.expressions.Aggregate((left, right) => left.And(right));
        }
    }
}
