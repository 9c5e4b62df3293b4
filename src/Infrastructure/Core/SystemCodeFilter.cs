using System;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// Asks for Count new serial codes of a code type.
    /// </summary>
    public class SystemCodeFilter
    {
        public int CodeType { get; set; }

        public int Count { get; set; }

        public Guid? OrgId { get; set; }
    }
}
