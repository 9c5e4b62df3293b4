using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services
{
    public class T_FO_TECH_DISCLOSURE_FROMServices : IT_FO_TECH_DISCLOSURE_FROMServices
    {
        private readonly MigrationContext context;

        public T_FO_TECH_DISCLOSURE_FROMServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_FO_TECH_DISCLOSURE_FROM> GetQueryable()
        {
            return context.Set<T_FO_TECH_DISCLOSURE_FROM>();
        }
    }
}
