namespace NORNEZA.MS.Domain.Entities.PP
{
    public static class CompletionExtensions
    {
        /// <summary>The department's completion, or one with no target and no counts.</summary>
        public static R_FM_DEPARTMENT_COMPLETION GetCompletion(this R_FM_DEPARTMENT_COMPLETION[] completions, Guid id)
        {
            return completions.FirstOrDefault(c => c.ID == id) ?? new R_FM_DEPARTMENT_COMPLETION { ID = id };
        }

        /// <summary>The team's completion, or one with no target and no counts.</summary>
        public static T GetTeamCompletion<T>(this T[] completions, Guid id) where T : R_FM_CLAZZ_TEAM_COMPLETION, new()
        {
            return completions.FirstOrDefault(c => c.ID == id) ?? new T { ID = id };
        }
    }
}
