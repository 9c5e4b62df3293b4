using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services
{
    public class T_FO_TEAM_ACTIVITYServices : IT_FO_TEAM_ACTIVITYServices
    {
        private readonly MigrationContext context;

        public T_FO_TEAM_ACTIVITYServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_FO_TEAM_ACTIVITY> GetQueryable()
        {
            return context.Set<T_FO_TEAM_ACTIVITY>();
        }
    }
}
