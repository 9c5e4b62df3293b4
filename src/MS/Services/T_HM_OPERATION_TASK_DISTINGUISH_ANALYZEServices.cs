using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services
{
    public class T_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices : IT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices
    {
        private readonly MigrationContext context;

        public T_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_HM_OPERATION_TASK_DISTINGUISH_ANALYZE> GetQueryable()
        {
            return context.Set<T_HM_OPERATION_TASK_DISTINGUISH_ANALYZE>();
        }
    }
}
