using NORNEZA.Infrastructure.Core;
using System.Linq;

namespace NORNEZA.PP.Services.Facade
{
    /// <summary>
    /// Reads the rows of one table.
    /// </summary>
    public class EntityFacade<T> where T : EntityBase
    {
        public FacadeDbContext DbContext { get; } = new FacadeDbContext();

        /// <summary>The rows joined with the rows their navigations point at.</summary>
        public IQueryable<T> JoinQueryable()
        {
            return DbContext.Db.Queryable<T>();
        }
    }
}
