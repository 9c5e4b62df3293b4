/*
 * Writes system log rows, stamped with the time of writing. Each row is saved at once through its
 * own context built from the request context's connection string, so the request context's pending
 * changes and transaction are not touched.
 */
using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Migrations;
using System;

namespace NORNEZA.BaseData.Services.FM
{
    public class PFSysLogService : IPFSysLogService
    {
        private readonly MigrationContext context;

        public PFSysLogService(MigrationContext context)
        {
            this.context = context;
        }

        public void AddLog(Guid orgId, Guid userId, string title, string content)
        {
            // The short form leaves the log type, code and second data field unset.
            Save(new T_PF_SYS_LOG { ORG_ID = orgId, USER_ID = userId, TITLE = title, DATA = content });
        }

        public void AddLog(Guid orgId, Guid userId, PFSysLogTypeEnum type, string code, string title, string data, string data2)
        {
            Save(new T_PF_SYS_LOG { ORG_ID = orgId, USER_ID = userId, LOG_TYPE = (int)type, CODE = code, TITLE = title, DATA = data, DATA2 = data2 });
        }

        /// <summary>A log is kept even where the job's own writes fail, so it is saved apart.</summary>
        private void Save(T_PF_SYS_LOG log)
        {
            log.CREATE_TIME = DateTime.Now;
            // A new context on a new connection takes no part in the request's transaction. A
            // rollback there does not remove the log, and the request's staged rows are not sent
            // by this save.
            using var logContext = new MigrationContext(context.Database.GetConnectionString());
            logContext.Add(log);
            // A failure here is thrown to the caller of AddLog.
            logContext.SaveChanges();
        }
    }
}
