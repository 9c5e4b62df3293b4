using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services
{
    public class T_HM_CRUCIAL_TASK_ANALYSISServices : IT_HM_CRUCIAL_TASK_ANALYSISServices
    {
        private readonly MigrationContext context;

        public T_HM_CRUCIAL_TASK_ANALYSISServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_HM_CRUCIAL_TASK_ANALYSIS> GetQueryable()
        {
            return context.Set<T_HM_CRUCIAL_TASK_ANALYSIS>();
        }
    }
}
