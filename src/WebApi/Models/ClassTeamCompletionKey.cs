namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// The key of a row of the class team page.
    /// </summary>
    public class ClassTeamCompletionKey<T1, T2, T3> : CompletionKey<T1, T2, T3>
    {
    }
}
