using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.BaseData.Domain.Entities.FM;

namespace NORNEZA.MS.Services
{
    public class T_FM_DEPARTMENTServices : IT_FM_DEPARTMENTServices
    {
        private readonly MigrationContext context;

        public T_FM_DEPARTMENTServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_FM_DEPARTMENT> GetQueryable()
        {
            return context.Set<T_FM_DEPARTMENT>();
        }
    }
}
