using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// One login of a user, at CREATE_TIME.
    /// </summary>
    public class T_BI_LOGIN_RECORD : EntityBase
    {
        public Guid? USER_ID { get; set; }
    }
}
