namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The JSON body of a job that reads a window of rows (Parameter1 "start|end").
    /// </summary>
    public class KeywordPageFilter : KeywordFilter
    {
    }
}
