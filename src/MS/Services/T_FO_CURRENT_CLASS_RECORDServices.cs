using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.MS.Services
{
    public class T_FO_CURRENT_CLASS_RECORDServices : IT_FO_CURRENT_CLASS_RECORDServices
    {
        private readonly MigrationContext context;

        public T_FO_CURRENT_CLASS_RECORDServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_FO_CURRENT_CLASS_RECORD> GetQueryable()
        {
            return context.Set<T_FO_CURRENT_CLASS_RECORD>();
        }
    }
}
