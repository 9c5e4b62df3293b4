using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.SC.BI;

namespace NORNEZA.MS.Services
{
    public class T_BI_NOTIFICATION_TASK_NEWServices : IT_BI_NOTIFICATION_TASK_NEWServices
    {
        private readonly MigrationContext context;

        public T_BI_NOTIFICATION_TASK_NEWServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_BI_NOTIFICATION_TASK_NEW> GetQueryable()
        {
            return context.Set<T_BI_NOTIFICATION_TASK_NEW>();
        }
    }
}
