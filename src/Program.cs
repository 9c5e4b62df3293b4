using NORNEZA.WebApi.Models;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Services.FM;
using NORNEZA.Migrations;
using NORNEZA.Utility;

var builder = WebApplication.CreateBuilder(args);
ConfigurationManager.Configuration = builder.Configuration;

builder.Services.AddControllers();
builder.Services.AddScoped(_ => new MigrationContext(ConfigurationManager.ConnectionStrings["default"]));
builder.Services.AddScoped<IFMSyncLogDetailService, FMSyncLogDetailService>();
builder.Services.AddSingleton<FM_CACHE>();
builder.Services.AddScoped<FMCompletionService>();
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
NORNEZA.Infrastructure.Api.AppContext.HttpContextAccessor = app.Services.GetRequiredService<IHttpContextAccessor>();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<MigrationContext>().Database.EnsureCreated();
}

app.MapControllers();
app.Run();

public partial class Program { }
