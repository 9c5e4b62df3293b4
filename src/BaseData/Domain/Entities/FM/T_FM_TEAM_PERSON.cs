using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班组人员: a member of a team.
    /// </summary>
    public class T_FM_TEAM_PERSON : EntityBase
    {
        public Guid TEAM_ID { get; set; }

        public Guid? PERSON_ID { get; set; }
    }
}
