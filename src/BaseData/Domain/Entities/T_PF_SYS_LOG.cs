using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>
    /// 系统日志: a message a job leaves for the administrators.
    /// </summary>
    public class T_PF_SYS_LOG : EntityBase
    {
        public Guid USER_ID { get; set; }

        public int LOG_TYPE { get; set; }

        public string CODE { get; set; }

        public string TITLE { get; set; }

        public string DATA { get; set; }

        public string DATA2 { get; set; }
    }
}
