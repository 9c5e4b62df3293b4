using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services
{
    public class T_HM_EVALUATE_RESULTServices : IT_HM_EVALUATE_RESULTServices
    {
        private readonly MigrationContext context;

        public T_HM_EVALUATE_RESULTServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_HM_EVALUATE_RESULT> GetQueryable()
        {
            return context.Set<T_HM_EVALUATE_RESULT>();
        }
    }
}
