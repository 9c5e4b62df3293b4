using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using System;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    public interface IFMNoticeService
    {
        /// <summary>
        /// Sends the person a notice of this type about the data, and saves the scheduled task
        /// with it.
        /// </summary>
        void SendMsg(NOTICETYPE type, Guid? dataId, Guid? personId, T_FM_SYNC_TASK task);
    }
}
