/*
 * Starts the web API. It points ConfigurationManager at the host's settings, registers the
 * controllers, the database context and the services they need, makes the HTTP context reachable
 * from static code, creates the database if it is missing, then serves requests.
 */
using NORNEZA.WebApi.Models;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Services.FM;
using NORNEZA.Migrations;
using NORNEZA.MS.Services;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.Utility;

var builder = WebApplication.CreateBuilder(args);
// This must come before anything reads ConfigurationManager, because the context factory and the
// settings helpers read through it and fail on a null Configuration.
ConfigurationManager.Configuration = builder.Configuration;

builder.Services.AddControllers();
// Each request scope gets its own context over the "default" connection, and the context is
// disposed with the scope.
builder.Services.AddScoped(_ => new MigrationContext(ConfigurationManager.ConnectionStrings["default"]));
builder.Services.AddScoped<IFMSyncLogDetailService, FMSyncLogDetailService>();
// A singleton, so cached completion targets outlive requests until a target save clears them.
builder.Services.AddSingleton<FM_CACHE>();
builder.Services.AddScoped<FMCompletionService>();
// Each registration is its own descriptor, so a request that asks for two of these interfaces gets
// two separate BITableServices instances.
builder.Services.AddScoped<IT_BI_FORM_RUN_ANALYSISService, BITableServices>();
builder.Services.AddScoped<IT_HM_NOTICE_RELEASEServices, BITableServices>();
builder.Services.AddScoped<IT_HM_RISK_TASKServices, BITableServices>();
builder.Services.AddScoped<IT_HM_HAZARD_TASKServices, BITableServices>();
builder.Services.AddScoped<IT_HM_EVALUATE_RESULTServices, BITableServices>();
builder.Services.AddScoped<IT_HM_JOBTASK_IDENTIFYServices, BITableServices>();
builder.Services.AddScoped<IT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices, BITableServices>();
builder.Services.AddScoped<IT_HM_ORDINARY_TASK_ANALYSISServices, BITableServices>();
builder.Services.AddScoped<IT_HM_CRUCIAL_TASK_ANALYSISServices, BITableServices>();
builder.Services.AddScoped<IT_HM_LICENSE_ANALYSISServices, BITableServices>();
builder.Services.AddScoped<IT_HM_FILE_PUBLISHServices, BITableServices>();
builder.Services.AddScoped<IT_BS_SAFE_CHECKServices, BITableServices>();
builder.Services.AddScoped<IT_BS_RISK_SUBMITServices, BITableServices>();
builder.Services.AddScoped<IT_BS_RISK_SUBMIT_CONTENT_DEALServices, BITableServices>();
builder.Services.AddScoped<IT_BS_RISK_SUBMIT_DELAY_APPLYServices, BITableServices>();
builder.Services.AddScoped<IT_FO_JOB_EVENT_RECORDServices, BITableServices>();
builder.Services.AddScoped<IT_FO_PRE_OPER_SCHServices, BITableServices>();
builder.Services.AddScoped<IT_FO_CRUCIAL_LICENSE_JOBServices, BITableServices>();
builder.Services.AddScoped<IT_FO_TECH_DISCLOSURE_FROMServices, BITableServices>();
builder.Services.AddScoped<IT_FO_JOB_ACTIVITY_RECORDServices, BITableServices>();
builder.Services.AddScoped<IT_FO_CURRENT_CLASS_RECORDServices, BITableServices>();
builder.Services.AddScoped<IT_FO_TEAM_ACTIVITYServices, BITableServices>();
builder.Services.AddScoped<IT_FO_PRE_SHIFT_MEETING_RECORDServices, BITableServices>();
builder.Services.AddScoped<IT_BI_NOTIFICATION_TASK_NEWServices, BITableServices>();
builder.Services.AddScoped<IT_FM_DEPARTMENTServices, BITableServices>();
builder.Services.AddScoped<IT_HM_RangePlanServices, T_HM_RangePlanServices>();
builder.Services.AddScoped<IBIAnalysisService, BIAnalysisService>();
builder.Services.AddScoped<NORNEZA.BaseData.Domain.IServices.IBIBSSafeCheckService, NORNEZA.BaseData.Services.BIBSSafeCheckService>();
builder.Services.AddScoped<IFMNotificationTaskService, FMNotificationTaskService>();
builder.Services.AddScoped<IPFCodeRuleService, PFCodeRuleService>();
builder.Services.AddScoped<IFMUserService, FMUserService>();
builder.Services.AddScoped<IFMDepartmentService, FMDepartmentService>();
builder.Services.AddScoped<IPFSysLogService, PFSysLogService>();
builder.Services.AddScoped<IFMNoticeService, FMNoticeService>();
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<NORNEZA.MS.Domain.IServices.ISCMTMeetingService, NORNEZA.MS.Services.SC.SCMTMeetingService>();

var app = builder.Build();
// The accessor is a singleton, so static code can reach the current request through it.
NORNEZA.Infrastructure.Api.AppContext.HttpContextAccessor = app.Services.GetRequiredService<IHttpContextAccessor>();

using (var scope = app.Services.CreateScope())
{
    // A scope is needed because the context is scoped. EnsureCreated builds the database only when
    // it is missing and leaves an existing one untouched.
    scope.ServiceProvider.GetRequiredService<MigrationContext>().Database.EnsureCreated();
}

app.MapControllers();
app.Run();

public partial class Program { }
