namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// The key of a row of the class team page.
    /// </summary>
    public class v<T1, T2, T3> : n<T1, T2, T3>
    {
    }
}
