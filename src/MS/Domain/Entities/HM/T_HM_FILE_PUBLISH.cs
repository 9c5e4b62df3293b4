/*
 * Stores a job task analysis file publication with only an integer overtime value.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业任务分析文件发布
    /// </summary>
    public class T_HM_FILE_PUBLISH : EntityBase
    {
        public int IS_OVERTIME { get; set; }
    }
}
