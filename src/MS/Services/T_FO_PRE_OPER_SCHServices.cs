using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services
{
    public class T_FO_PRE_OPER_SCHServices : IT_FO_PRE_OPER_SCHServices
    {
        private readonly MigrationContext context;

        public T_FO_PRE_OPER_SCHServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_FO_PRE_OPER_SCH> GetQueryable()
        {
            return context.Set<T_FO_PRE_OPER_SCH>();
        }
    }
}
