/*
 * Adds a system log row for a user's organisation, either short or with a log type, code and
 * second data field.
 */
using NORNEZA.BaseData.Domain.Enums.PF;
using System;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    public interface IPFSysLogService
    {
        void AddLog(Guid orgId, Guid userId, string title, string content);

        void AddLog(Guid orgId, Guid userId, PFSysLogTypeEnum type, string code, string title, string data, string data2);
    }
}
