using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services
{
    public class T_HM_NOTICE_RELEASEServices : IT_HM_NOTICE_RELEASEServices
    {
        private readonly MigrationContext context;

        public T_HM_NOTICE_RELEASEServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_HM_NOTICE_RELEASE> GetQueryable()
        {
            return context.Set<T_HM_NOTICE_RELEASE>();
        }
    }
}
