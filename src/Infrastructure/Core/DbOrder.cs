/*
 * Direction for a page's Sort field: Desc sorts descending, anything else ascending.
 */
namespace NORNEZA.Infrastructure.Core
{
    public enum DbOrder
    {
        Asc,
        Desc
    }
}
