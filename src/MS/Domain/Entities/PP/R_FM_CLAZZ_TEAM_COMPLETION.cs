using NORNEZA.WebApi.Models;

namespace NORNEZA.MS.Domain.Entities.PP
{
    /// <summary>
    /// A team's completion target and the summed counts of its forms.
    /// </summary>
    public class R_FM_CLAZZ_TEAM_COMPLETION : R_FM_DEPARTMENT_COMPLETION
    {
        public new CompletionRow<ClassTeamCompletionKey<Guid, string, Guid?>, int, int, int, int, int> GetResult(string name, Guid? departmentId)
        {
            return Result(new ClassTeamCompletionKey<Guid, string, Guid?> { ID = ID, NAME = name, PARENT_ID = departmentId });
        }
    }
}
