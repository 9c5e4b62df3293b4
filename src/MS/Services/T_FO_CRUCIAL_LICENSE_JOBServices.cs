using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services
{
    public class T_FO_CRUCIAL_LICENSE_JOBServices : IT_FO_CRUCIAL_LICENSE_JOBServices
    {
        private readonly MigrationContext context;

        public T_FO_CRUCIAL_LICENSE_JOBServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_FO_CRUCIAL_LICENSE_JOB> GetQueryable()
        {
            return context.Set<T_FO_CRUCIAL_LICENSE_JOB>();
        }
    }
}
