using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services
{
    public class T_HM_RISK_TASKServices : IT_HM_RISK_TASKServices
    {
        private readonly MigrationContext context;

        public T_HM_RISK_TASKServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_HM_RISK_TASK> GetQueryable()
        {
            return context.Set<T_HM_RISK_TASK>();
        }
    }
}
