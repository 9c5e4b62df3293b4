using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;

namespace NORNEZA.Utility
{
    /// <summary>
    /// Tasks shown on the home page of the app.
    /// </summary>
    public static class FmHomePageUtil
    {
        /// <summary>
        /// Hands the app one unfinished post-setting task (定岗任务) for each unit named by its ID,
        /// or for every unit where an ID is "0"; the unit is the task's source.
        /// </summary>
        public static void AddTask(List<string> ids, Action<T_FM_NOTIFICATION_TASK> saveApp, List<T_FM_ORG_CHART> charts)
        {
            foreach (var chart in charts.Where(c => ids.Contains("0") || ids.Contains(c.ID.ToString())))
            {
                saveApp(new T_FM_NOTIFICATION_TASK
                {
                    ORG_ID = chart.ORG_ID,
                    NOTICE_TITLE = "定岗任务",
                    SOURCE_DATA_ID = chart.ID,
                    TASK_STARTDT = DateTime.Now,
                    CREATE_TIME = DateTime.Now
                });
            }
        }
    }
}
