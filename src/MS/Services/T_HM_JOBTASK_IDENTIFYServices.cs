using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services
{
    public class T_HM_JOBTASK_IDENTIFYServices : IT_HM_JOBTASK_IDENTIFYServices
    {
        private readonly MigrationContext context;

        public T_HM_JOBTASK_IDENTIFYServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_HM_JOBTASK_IDENTIFY> GetQueryable()
        {
            return context.Set<T_HM_JOBTASK_IDENTIFY>();
        }
    }
}
