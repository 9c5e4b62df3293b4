using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.SC.BI;

namespace NORNEZA.MS.Services
{
    public class T_BI_FORM_RUN_ANALYSISService : IT_BI_FORM_RUN_ANALYSISService
    {
        private readonly MigrationContext context;

        public T_BI_FORM_RUN_ANALYSISService(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_BI_FORM_RUN_ANALYSIS> GetQueryable()
        {
            return context.Set<T_BI_FORM_RUN_ANALYSIS>();
        }
    }
}
