using System.Collections.Generic;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// One page of rows.
    /// </summary>
    public class PagedActionResult<T>
    {
        public IEnumerable<T> Data { get; set; }
    }
}
