using NORNEZA.Migrations;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.HM;

namespace NORNEZA.MS.Services
{
    public class T_HM_FILE_PUBLISHServices : IT_HM_FILE_PUBLISHServices
    {
        private readonly MigrationContext context;

        public T_HM_FILE_PUBLISHServices(MigrationContext context)
        {
            this.context = context;
        }

        public IQueryable<T_HM_FILE_PUBLISH> GetQueryable()
        {
            return context.Set<T_HM_FILE_PUBLISH>();
        }
    }
}
