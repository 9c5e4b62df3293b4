namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The JSON body of a job that reads OrgId and Parameter1; it is handed on as a BaseFilter.
    /// </summary>
    public class KeywordPageFilter : BaseFilter
    {
    }
}
