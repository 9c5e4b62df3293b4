using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.MS.Services
{
    public class T_BS_SAFE_CHECKServices : IT_BS_SAFE_CHECKServices
    {
        private readonly MigrationContext context;

        public T_BS_SAFE_CHECKServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_BS_SAFE_CHECK> GetQueryable()
        {
            return context.Set<T_BS_SAFE_CHECK>();
        }
    }
}
