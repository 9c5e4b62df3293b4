/*
 * Exposes a POST endpoint that sends a notice about a scheduled task's run result. It reads
 * optional ids from Parameter1 and loads the sync task through GetEntity with Keyword. It stamps
 * the task's start and success times with the local clock, then passes the ids and task to
 * FMNoticeService.SendMsg with the ProgramedTaskExecResultTask notice type. Any exception is
 * rethrown, wrapped with its message, and the endpoint yields true only when nothing is thrown.
 */
using System;
using System.Linq;
using NORNEZA.Infrastructure.Api;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Utility;
using System.Linq.Expressions;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        #region 初始化

        /// <summary>
        /// 发送消息通知
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost("SendMsg")]
        public JsonActionResult<bool> SendMsg([FromBody] KeywordFilter filter)
        {
            return this.SafeExecute(() =>
            {
                try
                {
                    // Both ids stay null when Parameter1 is null or empty, and SendMsg then
                    // receives nulls for them.
                    Guid? dataId = null;
                    Guid? personId = null;
                    if (!string.IsNullOrEmpty(filter.Parameter1))
                    {
                        // A parse failure in this block fails the run, and no message is sent.
                        try
                        {
                            // Tagged form: pairs such as DATA_ID=<guid> or KEY=<guid>, either
                            // alone or two joined by a comma.
                            if (filter.Parameter1.Contains("DATA_ID")|| filter.Parameter1.Contains("KEY"))
                            {
                                if (filter.Parameter1.Contains(","))
                                {
                                    var params1 = filter.Parameter1.Split(",");
                                    foreach (string item in params1)
                                    {
                                        // Each pair is split on '=' and the second segment is
                                        // parsed as a Guid, so a pair without '=' throws an index
                                        // error.
                                        if (item.Contains("DATA_ID"))
                                        {
                                            dataId = new Guid(item.Split("=")[1]);
                                        }
                                        else
                                        {
                                            // Any pair lacking DATA_ID lands here, so
                                            // "DATA_ID=a,KEY=b" gives dataId a and personId b, and
                                            // a later pair of the same kind overwrites an earlier
                                            // one.
                                            personId = new Guid(item.Split("=")[1]);
                                        }
                                    }
                                }
                                else
                                {
                                    string val = filter.Parameter1.Split("=")[1];
                                    if (filter.Parameter1.Contains("DATA_ID"))
                                    {
                                        dataId = new Guid(val);
                                    }
                                    else
                                    {
                                        personId = new Guid(val);
                                    }
                                }

                            }
                            else
                            {
                                // Untagged form: the whole value must be a bare Guid, which is
                                // taken as the data id.
                                dataId = new Guid(filter.Parameter1);
                            }
                        }
                        catch
                        {
                            throw;
                        }

                    }

                    T_FM_SYNC_TASK task = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                    task.CURR_TASK_START_TIME = System.DateTime.Now;
                    task.UPDATE_SUCCES_TIME = System.DateTime.Now;
                    // When a data id was supplied, the task's sync parameter is blanked before the
                    // task is handed to SendMsg.
                    if (dataId != null)
                    {
                        task.SYNC_PARAM = "";
                    }


                    FMNoticeService.SendMsg(NOTICETYPE.ProgramedTaskExecResultTask, dataId, personId, task);
                }
                catch (Exception ex)
                {
                    // The error keeps the message and the original exception; without a stack trace
                    // it also names the request path.
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message, ex);
                }
                // This is reached only if parsing, loading and sending all finished without an
                // exception.
                return true;
            });
        }
        #endregion
    }
}
