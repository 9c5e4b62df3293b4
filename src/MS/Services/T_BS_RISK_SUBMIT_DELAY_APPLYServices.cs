using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.MS.Services
{
    public class T_BS_RISK_SUBMIT_DELAY_APPLYServices : IT_BS_RISK_SUBMIT_DELAY_APPLYServices
    {
        private readonly MigrationContext context;

        public T_BS_RISK_SUBMIT_DELAY_APPLYServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_BS_RISK_SUBMIT_DELAY_APPLY> GetQueryable()
        {
            return context.Set<T_BS_RISK_SUBMIT_DELAY_APPLY>();
        }
    }
}
