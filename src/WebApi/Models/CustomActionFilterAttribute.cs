/*
 * Writes one sync-log row for each action it is applied to. OnActionExecuting builds a
 * T_FM_SYNC_LOG from the request path and trace identifier, copies organisation and parameter data
 * from a "filter" argument, and stores the log in HttpContext.Items. OnActionExecuted reads the
 * log back, picks a target database by rewriting the default connection string from the
 * organisation, sets the end time and row count, and saves the log. The two methods share state
 * only through the Items keys "syncLog", "syncID" and "Count".
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Collections.Generic;

namespace NORNEZA.WebApi.Models
{
    public class CustomActionFilterAttribute : Attribute, IActionFilter
    {
        /****AOP 用于日志记录（记录一次请求从开始到结束的运营时间）****/
        public void OnActionExecuting(ActionExecutingContext context)
        {
            // START_TIME and END_TIME both begin at now; END_TIME is overwritten after the action,
            // so their gap measures the action's run time.
            T_FM_SYNC_LOG model = new T_FM_SYNC_LOG
            {
                ID = Guid.NewGuid(),
                START_TIME = DateTime.Now,
                END_TIME = DateTime.Now,
                API_NAME = context.HttpContext.Request.Path,
                DATA_COUNT = 0,
                IS_SUCCESS = true,
                ENTITY_ORG_TPYE = 0,
                FLOW_STATUS = 0,
                FLOW_SEND_STATUS = 0,
                IS_DELETED = false,
                CREATE_TIME = DateTime.Now,
                MODIFY_TIME = DateTime.Now,
                TRACEIDENTIFIER = context.HttpContext.TraceIdentifier,
                ISINSERT = false

            };
            if (context.ActionArguments != null || context.ActionArguments.Count > 0)
            {
                foreach (KeyValuePair<string, object> argument in context.ActionArguments)
                {
                    // Only an argument named "filter" supplies ORG_ID and SYNC_PARAM; it is a
                    // KeywordFilter or a BaseFilter.
                    if (argument.Key == "filter")
                    {
                        BaseFilter filter = (BaseFilter)argument.Value;
                        // When OrgId is null, ORG_ID and SYNC_PARAM stay unset, and
                        // OnActionExecuted then keeps the default database.
                        if (filter.OrgId != null)
                        {
                            model.ORG_ID = filter.OrgId;
                            model.SYNC_PARAM = filter.Parameter1;
                        }

                    }
                }
            }
            // Only the first log stored for a request is kept, so a second run on the same request
            // does not replace the earlier log or its ID.
            if (!context.HttpContext.Items.ContainsKey("syncLog"))
            {
                context.HttpContext.Items.Add("syncLog", model);
                context.HttpContext.Items.Add("syncID", model.ID);
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            // Every exception raised while choosing the database or saving the log is caught here
            // and does not reach the caller.
            try
            {
                if (context.HttpContext.Items != null && context.HttpContext.Items.ContainsKey("syncLog"))
                {
                    var myLog = (T_FM_SYNC_LOG)context.HttpContext.Items["syncLog"];
                    string connectionStr = ConfigurationManager.ConnectionStrings["default"];
                    #region 网站路径区分功能开始
                    // This is the database name segment swapped out of the default connection
                    // string; if the string lacks it, Replace returns it unchanged.
                    var refStr = "mh_ops";
                    if (myLog.ORG_ID != null)
                    {
                        //首先取出模块
                        List<EnumsResult> moduleList = DataHelper.GetEnum("FilePathHead");
                        // tag stays null when no FilePathHead entry's NAME equals the upper-cased
                        // ORG_ID text, so no case matches and the default database is used.
                        int? tag = null;
                        foreach (var item in moduleList)
                        {
                            if (item.NAME == myLog.ORG_ID.Value.ToString().ToUpperInvariant())
                            {
                                tag = item.ID;
                                break;
                            }
                        }
                        // For example, an entry with ID 4 turns "...mh_ops..." into
                        // "...mh_dcjd..."; an ID outside 1 to 5 leaves the string as it was.
                        switch (tag)
                        {
                            case 1:
                                connectionStr = connectionStr.Replace(refStr, "mh_db");
                                break;
                            case 4:
                                connectionStr = connectionStr.Replace(refStr, "mh_dcjd");
                                break;
                            case 5:
                                connectionStr = connectionStr.Replace(refStr, "mh_gxbb");
                                break;
                            case 2:
                                connectionStr = connectionStr.Replace(refStr, "mh_lyxt");
                                break;
                            case 3:
                                connectionStr = connectionStr.Replace(refStr, "mh_lyyl");
                                break;
                        }
                    }
                    #endregion

                    myLog.TRACEIDENTIFIERED = context.HttpContext.TraceIdentifier;
                    myLog.END_TIME = DateTime.Now;
                    // Count is optional. "12" gives 12, while a value that does not parse as an
                    // integer is dropped by the empty catch, and DATA_COUNT keeps its starting 0.
                    if (context.HttpContext.Items.ContainsKey("Count"))
                    {
                        try
                        {
                            myLog.DATA_COUNT = int.Parse(context.HttpContext.Items["Count"].ToString());
                        }
                        catch { }

                    }
                    // Each request opens its own context on the chosen connection string, inserts
                    // just this one log and disposes the context.
                    using (var con = new MigrationContext(connectionStr))
                    {
                        con.AddEntity(myLog);
                        con.SaveChanges();
                    }
                }

            }
            catch { }
        }

    }
}
