/*
 * Declares an empty home-page display entity with only a parameterless constructor.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 首页展示
    /// </summary>
    public class BIHomeShow
    {
        public BIHomeShow() { }
    }
}
