using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Migrations;
using System;
using System.Linq;

namespace NORNEZA.BaseData.Services.FM
{
    public class FMNoticeService : IFMNoticeService
    {
        private readonly MigrationContext context;
        private readonly IFMNotificationTaskService notificationTaskService;

        public FMNoticeService(MigrationContext context, IFMNotificationTaskService notificationTaskService)
        {
            this.context = context;
            this.notificationTaskService = notificationTaskService;
        }

        /// <summary>
        /// The notice is a task of the person (a user) about the data, titled with the scheduled
        /// task's execution result; where the person is no user, only the task is saved.
        /// </summary>
        public void SendMsg(NOTICETYPE type, Guid? dataId, Guid? personId, T_FM_SYNC_TASK task)
        {
            var user = personId == null ? null : context.Set<T_FM_USER>().AsNoTracking().FirstOrDefault(u => u.ID == personId);
            if (task != null)
                context.Update(task);
            if (user != null)
                context.Add(notificationTaskService.InsertUserNoticeTaskModel("定时任务执行结果", dataId, user.ORG_ID, user.ID, user.NAME, DateTime.Now, (int)type, task?.CODE));
            context.SaveChanges();
            context.ChangeTracker.Clear();
        }
    }
}
