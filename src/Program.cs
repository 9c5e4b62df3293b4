using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Services.FM;
using NORNEZA.Migrations;
using NORNEZA.MS.Services;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.Utility;

var builder = WebApplication.CreateBuilder(args);
ConfigurationManager.Configuration = builder.Configuration;

builder.Services.AddControllers();
builder.Services.AddScoped(_ => new MigrationContext(ConfigurationManager.ConnectionStrings["default"]));
builder.Services.AddScoped<IFMSyncLogDetailService, FMSyncLogDetailService>();
builder.Services.AddScoped<IT_BI_FORM_RUN_ANALYSISService, T_BI_FORM_RUN_ANALYSISService>();
builder.Services.AddScoped<IT_HM_NOTICE_RELEASEServices, T_HM_NOTICE_RELEASEServices>();
builder.Services.AddScoped<IT_HM_RISK_TASKServices, T_HM_RISK_TASKServices>();
builder.Services.AddScoped<IT_HM_HAZARD_TASKServices, T_HM_HAZARD_TASKServices>();
builder.Services.AddScoped<IT_HM_EVALUATE_RESULTServices, T_HM_EVALUATE_RESULTServices>();
builder.Services.AddScoped<IT_HM_JOBTASK_IDENTIFYServices, T_HM_JOBTASK_IDENTIFYServices>();
builder.Services.AddScoped<IT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices, T_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices>();
builder.Services.AddScoped<IT_HM_ORDINARY_TASK_ANALYSISServices, T_HM_ORDINARY_TASK_ANALYSISServices>();
builder.Services.AddScoped<IT_HM_CRUCIAL_TASK_ANALYSISServices, T_HM_CRUCIAL_TASK_ANALYSISServices>();
builder.Services.AddScoped<IT_HM_LICENSE_ANALYSISServices, T_HM_LICENSE_ANALYSISServices>();
builder.Services.AddScoped<IT_HM_FILE_PUBLISHServices, T_HM_FILE_PUBLISHServices>();
builder.Services.AddScoped<IT_BS_SAFE_CHECKServices, T_BS_SAFE_CHECKServices>();
builder.Services.AddScoped<IT_BS_RISK_SUBMITServices, T_BS_RISK_SUBMITServices>();
builder.Services.AddScoped<IT_BS_RISK_SUBMIT_CONTENT_DEALServices, T_BS_RISK_SUBMIT_CONTENT_DEALServices>();
builder.Services.AddScoped<IT_BS_RISK_SUBMIT_DELAY_APPLYServices, T_BS_RISK_SUBMIT_DELAY_APPLYServices>();
builder.Services.AddScoped<IT_FO_JOB_EVENT_RECORDServices, T_FO_JOB_EVENT_RECORDServices>();
builder.Services.AddScoped<IT_FO_PRE_OPER_SCHServices, T_FO_PRE_OPER_SCHServices>();
builder.Services.AddScoped<IT_FO_CRUCIAL_LICENSE_JOBServices, T_FO_CRUCIAL_LICENSE_JOBServices>();
builder.Services.AddScoped<IT_FO_TECH_DISCLOSURE_FROMServices, T_FO_TECH_DISCLOSURE_FROMServices>();
builder.Services.AddScoped<IT_FO_JOB_ACTIVITY_RECORDServices, T_FO_JOB_ACTIVITY_RECORDServices>();
builder.Services.AddScoped<IT_FO_CURRENT_CLASS_RECORDServices, T_FO_CURRENT_CLASS_RECORDServices>();
builder.Services.AddScoped<IT_FO_TEAM_ACTIVITYServices, T_FO_TEAM_ACTIVITYServices>();
builder.Services.AddScoped<IT_FO_PRE_SHIFT_MEETING_RECORDServices, T_FO_PRE_SHIFT_MEETING_RECORDServices>();
builder.Services.AddScoped<IT_BI_NOTIFICATION_TASK_NEWServices, T_BI_NOTIFICATION_TASK_NEWServices>();
builder.Services.AddScoped<IT_FM_DEPARTMENTServices, T_FM_DEPARTMENTServices>();
builder.Services.AddScoped<IT_HM_RangePlanServices, T_HM_RangePlanServices>();
builder.Services.AddScoped<IBIAnalysisService, BIAnalysisService>();
builder.Services.AddScoped<IFMNotificationTaskService, FMNotificationTaskService>();
builder.Services.AddScoped<IPFCodeRuleService, PFCodeRuleService>();
builder.Services.AddScoped<IFMUserService, FMUserService>();
builder.Services.AddScoped<IFMDepartmentService, FMDepartmentService>();
builder.Services.AddScoped<IPFSysLogService, PFSysLogService>();
builder.Services.AddScoped<NORNEZA.MS.Domain.IServices.ISCMTMeetingService, NORNEZA.MS.Services.SC.SCMTMeetingService>();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<MigrationContext>().Database.EnsureCreated();
}

app.MapControllers();
app.Run();

public partial class Program { }
