using NORNEZA.WebApi.Models;

namespace NORNEZA.MS.Domain.Entities.PP
{
    /// <summary>
    /// A team's completion target and counts, keyed as the department rows are.
    /// </summary>
    public class R_FM_TEAM_COMPLETION : R_FM_CLAZZ_TEAM_COMPLETION
    {
        public new CompletionRow<CompletionKey<Guid?, string, Guid?>, int, int, int, int, int> GetResult(string name, Guid? departmentId)
        {
            return Result(new CompletionKey<Guid?, string, Guid?> { ID = ID, NAME = name, PARENT_ID = departmentId });
        }
    }
}
