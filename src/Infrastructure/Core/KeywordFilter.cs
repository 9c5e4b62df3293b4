namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The JSON body of a job.
    /// </summary>
    public class KeywordFilter : BaseFilter
    {
    }
}
