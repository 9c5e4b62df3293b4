using Microsoft.EntityFrameworkCore;
using NORNEZA.Migrations;
using NORNEZA.Utility;
using System.Linq;

namespace NORNEZA.PP.Services.Facade
{
    /// <summary>
    /// A database context over the "default" connection string that reads rows with the rows
    /// their single navigations point at.
    /// </summary>
    public class FacadeDbContext
    {
        private readonly MigrationContext context = new MigrationContext(ConfigurationManager.ConnectionStrings["default"]);

        public FacadeDbContext Db => this;

        public IQueryable<T> Queryable<T>() where T : class
        {
            IQueryable<T> query = context.Set<T>().AsNoTracking();
            foreach (var navigation in context.Model.FindEntityType(typeof(T)).GetNavigations().Where(n => !n.IsCollection))
                query = query.Include(navigation.Name);
            return query;
        }
    }
}
