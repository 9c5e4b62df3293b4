namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The JSON body of a job that reads pages.
    /// </summary>
    public class KeywordPageFilter : KeywordFilter
    {
    }
}
