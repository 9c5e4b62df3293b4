/*
 * Drives the BI analysis jobs over HTTP and checks the rows they write back, read through the
 * fixture's database helpers. Each test makes a fresh organisation GUID and filters every read by
 * it, so rows stored by other tests in the shared database do not enter its counts. A test first
 * inserts source rows, then posts one job with that organisation as OrgId, then compares the
 * stored counts, rates and names with values worked out by hand from the inserted rows. Run
 * asserts the job's isSuccessful flag, so a job that answers HTTP success but reports failure
 * still fails the test.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.MS.Domain.Enums.BI;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class BIAnalysisControllerTests(ApiFixture api)
{
    /// <summary>
    /// The whole answer is the assertion message, so a failing job shows its own error text in the
    /// test output.
    /// </summary>
    private async Task Run(string job, object body)
    {
        var result = await api.Post("/api/PP/BIAnalysis/" + job, body);
        Assert.True(result.GetProperty("isSuccessful").GetBoolean(), result.ToString());
    }

    /// <summary>
    /// A notification with NOTICE_STATUS 2 whose SOURCE_DATA_ID points at a form record; in the
    /// form tests below, a finished record that has such a notice is expected under
    /// OVER_FINISH_QTY.
    /// </summary>
    private static T_FM_NOTIFICATION_TASK LateNotice(Guid org, Guid source) =>
        new() { ORG_ID = org, NOTICE_STATUS = 2, SOURCE_DATA_ID = source };

    /// <summary>
    /// Single fails if the job wrote no row, or more than one row, for this form of the
    /// organisation.
    /// </summary>
    private static T_BI_FORM_RUN_ANALYSIS Row(Guid org, string form) =>
        ApiFixture.Read<T_BI_FORM_RUN_ANALYSIS>().Single(r => r.ORG_ID == org && r.FORM_NAME == form);

    /// <summary>
    /// Tuple order is total, finished, over-finished, unfinished, finish rate, normal finish rate.
    /// </summary>
    private static (int, int, int, int, string, string) Counts(T_BI_FORM_RUN_ANALYSIS r) =>
        (r.TOTAL_QTY, r.FINISH_QTY, r.OVER_FINISH_QTY, r.UNFINISH_QTY, r.FINISH_RATE, r.NORMAL_FINISH_RATE);

    /// <summary>
    /// The Disposed plan with a late notice is over-finished, the other Disposed plan is finished
    /// and the default plan is unfinished, so the total is 3, FINISH_RATE (1+1)/3 = 67% and
    /// NORMAL_FINISH_RATE 1/3 = 33%. The notice with status 2 but no source changes nothing. The
    /// stored row keeps its ID and NUM 99 while its TOTAL_QTY 7 becomes 3, so the job updates it in
    /// place. A form with no records still gets a row, with a total of 0 and "0%".
    /// </summary>
    [Fact]
    public async Task AddRiskMoudleInfoCountsEachFormAndUpdatesTheStoredRow()
    {
        var org = Guid.NewGuid();
        var late = new T_HM_EVALUATION_PLAN { ORG_ID = org, STATUS = FOPreMeetingStatusEnum.Disposed };
        var stored = new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, MOUDLE_NAME = "风险管理", FORM_NAME = "年度风险评价计划审核表", NUM = 99, TOTAL_QTY = 7 };
        ApiFixture.Insert(late, LateNotice(org, late.ID), stored, new T_FM_NOTIFICATION_TASK { ORG_ID = org, NOTICE_STATUS = 2 },
            new T_HM_EVALUATION_PLAN { ORG_ID = org, STATUS = FOPreMeetingStatusEnum.Disposed },
            new T_HM_EVALUATION_PLAN { ORG_ID = org },
            new T_HM_JOBTASK_IDENTIFY { ORG_ID = org, IS_PUBLISH = FOPreMeetingStatusEnum.Disposed });

        // One second back, so an ANALYSIS_DATE stamped by the job a moment later still passes the
        // >= check even if it is stored with less precision.
        var start = DateTime.Now.AddSeconds(-1);
        await Run("AddRiskMoudleInfo", new { OrgId = org });

        // Every row of the organisation, including the stored one, must carry the date of this
        // run.
        Assert.All(ApiFixture.Read<T_BI_FORM_RUN_ANALYSIS>().Where(r => r.ORG_ID == org), r => Assert.True(r.ANALYSIS_DATE >= start));
        // Thirteen rows for the module, one per form, whether or not the form has data.
        Assert.Equal(13, ApiFixture.Read<T_BI_FORM_RUN_ANALYSIS>().Count(r => r.ORG_ID == org && r.MOUDLE_NAME == "风险管理"));
        var plan = Row(org, "年度风险评价计划审核表");
        Assert.Equal((stored.ID, 99), (plan.ID, plan.NUM));
        Assert.Equal((3, 1, 1, 1, "67%", "33%"), Counts(plan));
        Assert.Equal((1, 1, 0, 0, "100%", "100%"), Counts(Row(org, "作业任务识别")));
        var empty = Row(org, "作业任务分析文件发布");
        Assert.Equal((13, 0, "0%"), (empty.NUM, empty.TOTAL_QTY, empty.FINISH_RATE));
    }

    /// <summary>
    /// The three checks give plan counts of 3/1/1/1, as in the first test. Only the two with
    /// STATUSPLAN 20 enter the check record form: the late one with STATUCHECK 20 is over-finished
    /// and the other is unfinished, so 2 total, 50% and 0%. The risk submit with SUBMIT_STATUS 40
    /// alone gives 1 of 1 finished.
    /// </summary>
    [Fact]
    public async Task AddSafeCheckMoudleInfoCountsPlannedChecksAsTheRecordPopulation()
    {
        var org = Guid.NewGuid();
        var late = new T_BS_SAFE_CHECK { ORG_ID = org, STATUSPLAN = 20, STATUCHECK = 20 };
        ApiFixture.Insert(late, LateNotice(org, late.ID),
            new T_BS_SAFE_CHECK { ORG_ID = org, STATUSPLAN = 20 },
            new T_BS_SAFE_CHECK { ORG_ID = org },
            new T_BS_RISK_SUBMIT { ORG_ID = org, SUBMIT_STATUS = 40 });

        var start = DateTime.Now.AddSeconds(-1);
        await Run("AddSafeCheckMoudleInfo", new { OrgId = org });

        Assert.All(ApiFixture.Read<T_BI_FORM_RUN_ANALYSIS>().Where(r => r.ORG_ID == org), r => Assert.True(r.ANALYSIS_DATE >= start));
        Assert.Equal(5, ApiFixture.Read<T_BI_FORM_RUN_ANALYSIS>().Count(r => r.ORG_ID == org && r.MOUDLE_NAME == "安全检查"));
        Assert.Equal((3, 1, 1, 1, "67%", "33%"), Counts(Row(org, "检查任务制定")));
        Assert.Equal((2, 0, 1, 1, "50%", "0%"), Counts(Row(org, "检查记录")));
        Assert.Equal((1, 1, 0, 0, "100%", "100%"), Counts(Row(org, "隐患上报")));
    }

    /// <summary>
    /// The confirmed current class record counts as finished even with OVERTIME 是, so 1 of 1 and
    /// 100%. Of the two handover records, none is expected finished, one over-finished and one
    /// unfinished, giving 50% and 0%. The two approved job event records split into one
    /// over-finished (the one with the late notice) and one finished, so FINISH_RATE is 2/2 = 100%
    /// and NORMAL_FINISH_RATE 1/2 = 50%.
    /// </summary>
    [Fact]
    public async Task AddOperationMoudleInfoCountsHandoversFromTheHandoverRecords()
    {
        var org = Guid.NewGuid();
        var late = new T_FO_JOB_EVENT_RECORD { ORG_ID = org, FORM_STATUS = (int)APPROVEMENTSTATUSENUM.审批完成 };
        ApiFixture.Insert(late, LateNotice(org, late.ID), new T_FM_NOTIFICATION_TASK { ORG_ID = org, NOTICE_STATUS = 2 },
            new T_FO_CURRENT_CLASS_RECORD { ORG_ID = org, SHIFT_STATUS = (int)FOShiftStatusEnum.确认完成, OVERTIME = FOISOVERTIME.是 },
            new T_FO_CHANGE_SHIFT_RECORD { ORG_ID = org, SHIFT_STATUS = (int)FOShiftStatusEnum.已交接班, OVERTIME = FOISOVERTIME.否 },
            new T_FO_CHANGE_SHIFT_RECORD { ORG_ID = org },
            new T_FO_JOB_EVENT_RECORD { ORG_ID = org, FORM_STATUS = (int)APPROVEMENTSTATUSENUM.审批完成 });

        var start = DateTime.Now.AddSeconds(-1);
        await Run("AddOperationMoudleInfo", new { OrgId = org });

        Assert.All(ApiFixture.Read<T_BI_FORM_RUN_ANALYSIS>().Where(r => r.ORG_ID == org), r => Assert.True(r.ANALYSIS_DATE >= start));
        // Nine rows for the 作业现场管理 module.
        Assert.Equal(9, ApiFixture.Read<T_BI_FORM_RUN_ANALYSIS>().Count(r => r.ORG_ID == org && r.MOUDLE_NAME == "作业现场管理"));
        Assert.Equal((1, 1, 0, 0, "100%", "100%"), Counts(Row(org, "岗位当班工作记录")));
        Assert.Equal((2, 0, 1, 1, "50%", "0%"), Counts(Row(org, "岗位交接班记录")));
        Assert.Equal((2, 1, 1, 0, "100%", "50%"), Counts(Row(org, "作业活动记录（一般作业）")));
    }

    /// <summary>
    /// Mine's tasks are 2, 20, 100 and 400 days old. ALL totals 3, the same as PASTYEAR, so the
    /// 400-day task is counted in no window. Among the three counted tasks, statuses 1, 2 and 0
    /// give one finished, one over-finished and one unfinished: "67" and "33", written without the
    /// percent sign used by the form analyses.
    /// </summary>
    [Fact]
    public async Task AddTaskInfoReplacesTheSummariesOfEachLevelWindowAndModule()
    {
        var org = Guid.NewGuid();
        var now = DateTime.Now;
        var mine = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "矿山部" };
        var shop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", PARENT_ID = mine.ID };
        // Every task hangs on mine through DEPT_DEPARTMENT_ID.
        T_BI_NOTIFICATION_TASK_NEW Task(int daysAgo, string module, int status) => new()
            { ORG_ID = org, CREATE_DATE = now.AddDays(-daysAgo), DEPT_DEPARTMENT_ID = mine.ID, MOUDLE_NAME = module, NOTICE_STATUS = status };
        var recent = Task(2, "风险管理", 1);
        // Only this 2-day-old task names the workshop, and it is the source of the workshop's
        // PASTWEEK row.
        recent.SHOP_DEPARTMENT_ID = shop.ID;
        ApiFixture.Insert(mine, shop, new T_FM_DEPARTMENT { ORG_ID = org, NAME = "选矿部" }, recent,
            Task(20, "风险管理", 2), Task(100, "安全检查", 0), Task(400, "安全检查", 1),
            new T_BI_SYSTEM_RUN_SUMMARY { ORG_ID = org, DEPARTMENT_NAME = "旧" });

        await Run("AddTaskInfo", new { OrgId = org });

        var rows = ApiFixture.Read<T_BI_SYSTEM_RUN_SUMMARY>().Where(r => r.ORG_ID == org).ToList();
        Assert.Equal(10, rows.Count);
        var all = rows.Single(r => r.DEPARTMENT_ID == mine.ID && r.TYPE == BIEnums.FilterTimeType.ALL);
        Assert.Equal((3, 1, 1, 1, "67", "33"), (all.TOTAL_QTY, all.FINISH_QTY, all.OVER_FINISH_QTY, all.UNFINISH_QTY, all.FINISH_RATE, all.NORMAL_FINISH_RATE));
        Assert.Equal(FMDepartmentType.DEPT, all.DEPARTMENT_TYPE);
        // Expected totals per window: 1 for the week, 2 for the month (adding the 20-day task),
        // still 2 for three months because the 100-day task lies outside, and 3 for the year.
        Assert.Equal(new[] { 1, 2, 2, 3 }, new[] { BIEnums.FilterTimeType.PASTWEEK, BIEnums.FilterTimeType.PASTMONTH, BIEnums.FilterTimeType.PASTTHREEMONTH, BIEnums.FilterTimeType.PASTYEAR }
            .Select(w => rows.Single(r => r.DEPARTMENT_ID == mine.ID && r.TYPE == w).TOTAL_QTY));
        var workshop = rows.Single(r => r.DEPARTMENT_ID == shop.ID && r.TYPE == BIEnums.FilterTimeType.PASTWEEK);
        Assert.Equal((FMDepartmentType.FACTORY, mine.ID, "车间"), (workshop.DEPARTMENT_TYPE, workshop.PARENT_DEPARTMENT_ID.Value, workshop.DEPARTMENT_NAME));
        // The risk module holds the status-1 and status-2 tasks; a FINISH_RATE of "100" means
        // over-finished tasks count as finished here.
        var modules = ApiFixture.Read<T_BI_MOULD_RUN_SUMMARY>().Where(r => r.ORG_ID == org && r.TYPE == BIEnums.FilterTimeType.ALL).ToList();
        Assert.Equal((2, "100"), modules.Where(m => m.MOUDLE_NAME == "风险管理").Select(m => (m.TOTAL_QTY, m.FINISH_RATE)).Single());
        // 24 monthly rows, with twelve distinct month labels for mine.
        var months = ApiFixture.Read<T_BI_DEPARTMENT_MONTH_RUN>().Where(r => r.ORG_ID == org).ToList();
        Assert.Equal(24, months.Count);
        Assert.Equal(12, months.Where(m => m.DEPARTMENT_ID == mine.ID).Select(m => m.MONTHStr).Distinct().Count());
    }

    /// <summary>
    /// The organisation has one department and one finished task, created one second into the
    /// current month. All twelve monthly rows must belong to that department, and the current
    /// month's row carries the label year, 年, month, 月 with finish rate "100".
    /// </summary>
    [Fact]
    public async Task AddTaskInfoGivesMonthlyRowsOnlyToTheDepartmentThatExists()
    {
        var org = Guid.NewGuid();
        var plant = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "选矿部" };
        // First day of this month: on the 17th, AddDays(1 - 17) moves back 16 days to the 1st.
        var monthStart = DateTime.Today.AddDays(1 - DateTime.Today.Day);
        ApiFixture.Insert(plant, new T_BI_NOTIFICATION_TASK_NEW { ORG_ID = org, CREATE_DATE = monthStart.AddSeconds(1), DEPT_DEPARTMENT_ID = plant.ID, NOTICE_STATUS = 1 });

        await Run("AddTaskInfo", new { OrgId = org });

        var months = ApiFixture.Read<T_BI_DEPARTMENT_MONTH_RUN>().Where(r => r.ORG_ID == org).ToList();
        Assert.Equal(12, months.Count(m => m.DEPARTMENT_ID == plant.ID));
        Assert.Equal(12, months.Count);
        Assert.Equal("100", months.Single(m => m.MONTHStr == $"{monthStart.Year}年{monthStart.Month}月").FINISH_RATE);
    }

    /// <summary>
    /// The BI copies take TABLE_NAME and SOURCE_FORMCODE from their source notices. The FO001 copy
    /// gets module 作业现场管理, the copy of the notice on T_SC_MT_MEETING gets 会议管理 although its code is
    /// SC010, and the PF135 copy keeps a null TABLE_NAME.
    /// </summary>
    [Fact]
    public async Task UpdateTaskTableNewCopiesTheTableAndNamesTheModuleOfTheBICopies()
    {
        var org = Guid.NewGuid();
        var hour = DateTime.Now.AddHours(-1);
        T_FM_NOTIFICATION_TASK Notice(string code, string table) => new() { ORG_ID = org, CREATE_TIME = hour, SOURCE_FORMCODE = code, TABLE_NAME = table };
        var tasks = new[] { Notice("FO001", "T_FO_A"), Notice("SC010", "T_SC_MT_MEETING"), Notice("PF135", "T_PF_A") };
        var copies = tasks.Select(t => new T_BI_NOTIFICATION_TASK_NEW { ORG_ID = org, TASK_ID = t.ID, CREATE_DATE = hour }).ToArray();
        ApiFixture.Insert(tasks);
        ApiFixture.Insert(copies);

        await Run("UpdateTaskTableNew", new { OrgId = org });

        var stored = ApiFixture.Read<T_BI_NOTIFICATION_TASK_NEW>().Where(r => r.ORG_ID == org).ToDictionary(r => r.TASK_ID.Value);
        Assert.Equal(("T_FO_A", "FO001", "作业现场管理"), (stored[tasks[0].ID].TABLE_NAME, stored[tasks[0].ID].SOURCE_FORMCODE, stored[tasks[0].ID].MOUDLE_NAME));
        Assert.Equal("会议管理", stored[tasks[1].ID].MOUDLE_NAME);
        Assert.Null(stored[tasks[2].ID].TABLE_NAME);
        // Post rather than Run, because this call must report failure. Parameter1 holds only a
        // start date, and the answer's errorMessage asks for a start and an end date separated by
        // "|".
        var failed = await api.Post("/api/PP/BIAnalysis/UpdateTaskTableNew", new { OrgId = org, Parameter1 = "2024-03-01" });
        Assert.Equal("错误日志：[Message]必须传入开始日期和结束日期，以|符号分隔", failed.GetProperty("errorMessage").GetString());
    }

    /// <summary>
    /// Each notice takes the TABLE_NAME of the T_PF_FORM with its code, and FO001_SHOWPRINT also
    /// resolves to T_FO_A. The PF135 notice stays null even though a form exists for that code.
    /// </summary>
    [Fact]
    public async Task UpdateTaskTableFillsTheTableNameFromTheFormCode()
    {
        var org = Guid.NewGuid();
        var hour = DateTime.Now.AddHours(-1);
        T_FM_NOTIFICATION_TASK Notice(string code) => new() { ORG_ID = org, CREATE_TIME = hour, SOURCE_FORMCODE = code };
        var tasks = new[] { Notice("FO001"), Notice("FO001_SHOWPRINT"), Notice("PF135") };
        ApiFixture.Insert(tasks);
        ApiFixture.Insert(new T_PF_FORM { ORG_ID = org, CODE = "FO001", TABLE_NAME = "T_FO_A" }, new T_PF_FORM { ORG_ID = org, CODE = "PF135", TABLE_NAME = "T_PF_A" });

        await Run("UpdateTaskTable", new { OrgId = org });

        var tables = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).ToDictionary(t => t.ID, t => t.TABLE_NAME);
        Assert.Equal(new[] { "T_FO_A", "T_FO_A", null }, tasks.Select(t => tables[t.ID]));
    }

    /// <summary>
    /// Expected types, in order: 7 for PF135 with a plain title, 8 for PF119, 8 for titles
    /// containing 审核 even on PF135, and 0 for the ten-day-old PF135 notice, which lies outside the
    /// last week and is left untouched.
    /// </summary>
    [Fact]
    public async Task UpdateNoticeTypeMarksReviewTasksOfTheLastWeek()
    {
        var org = Guid.NewGuid();
        T_FM_NOTIFICATION_TASK Notice(string code, string title, int daysAgo = 1) =>
            new() { ORG_ID = org, CREATE_TIME = DateTime.Now.AddDays(-daysAgo), SOURCE_FORMCODE = code, NOTICE_TITLE = title };
        var tasks = new[] { Notice("PF135", "通知"), Notice("PF119", "通知"), Notice("FO001", "安全审核"), Notice("PF135", "计划审核"), Notice("PF135", "通知", 10) };
        ApiFixture.Insert(tasks);

        await Run("UpdateNoticeType", new { OrgId = org });

        var types = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).ToDictionary(t => t.ID, t => t.NOTICE_TYPE);
        Assert.Equal(new[] { 7, 8, 8, 8, 0 }, tasks.Select(t => types[t.ID]));
    }

    /// <summary>The window of these jobs is the last hour before the run.</summary>
    [Theory]
    [InlineData("AddNoticeTask")]
    [InlineData("AddNoticeTaskNew")]
    public async Task AddNoticeTaskSummarisesEachTitleOfTheLastHourAndClosesTheNotices(string job)
    {
        var org = Guid.NewGuid();
        Guid first = Guid.NewGuid(), second = Guid.NewGuid();
        T_FM_NOTIFICATION_TASK Notice(int minutesAgo, Guid person) =>
            new() { ORG_ID = org, NOTICE_TITLE = "巡检", NOTICE_TIME = DateTime.Now.AddMinutes(-minutesAgo), TABLE_NAME = "T_A", NOTICE_PERSON_ID = person };
        // The 90-minute-old notice lies outside the hour, so it is neither summarised nor closed.
        var old = Notice(90, first);
        ApiFixture.Insert(Notice(1, first), Notice(2, first), Notice(3, second), old);

        await Run(job, new { OrgId = org });

        // Summary rows are matched on NOTICE_ORGID and keyed by person. Each carries the notice
        // count in StatusCount and in Message, NOTICE_TYPE -1, and the TABLE_NAME of its notices.
        var summaries = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.NOTICE_ORGID == org).ToDictionary(t => t.NOTICE_PERSON_ID.Value);
        Assert.Equal(2, summaries.Count);
        var summary = summaries[first];
        Assert.Equal((2, "有2条[巡检]通知需要处理", -1, "T_A"), (summary.StatusCount, summary.Message, summary.NOTICE_TYPE, summary.TABLE_NAME));
        Assert.Equal((1, "有1条[巡检]通知需要处理"), (summaries[second].StatusCount, summaries[second].Message));
        var notices = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).ToList();
        // Notices of the hour are closed as completed, with TASK_STATUS 1 and handler 后台通知系统.
        Assert.All(notices.Where(n => n.ID != old.ID), n => Assert.Equal(((int)FMNoticeStatusType.STATUS_COMPLETED, 1, "后台通知系统"), (n.NOTICE_STATUS, n.TASK_STATUS, n.HANDLER)));
        Assert.Equal((0, null), notices.Where(n => n.ID == old.ID).Select(n => (n.NOTICE_STATUS, n.HANDLER)).Single());
    }

    /// <summary>
    /// Console.Error is process-wide and the program runs in the same process, so the job's
    /// error-stream lines land in the writer. The finally block restores the old stream even when
    /// the job fails, so later output is not swallowed.
    /// </summary>
    private static async Task<string> ErrorLog(Func<Task> action)
    {
        var log = new StringWriter();
        var error = Console.Error;
        Console.SetError(log);
        try { await action(); }
        finally { Console.SetError(error); }
        return log.ToString();
    }

    /// <summary>
    /// The 14-day-old row is deleted and the 12-day-old row kept. The log must name one row to
    /// delete and contain the remaining-count line exactly as the job writes it.
    /// </summary>
    [Fact]
    public async Task DeleteJobEventPersonDeletesAnalysisRowsOlderThanThirteenDaysAndLogsTheCounts()
    {
        var org = Guid.NewGuid();
        var old = new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, ANALYSIS_DATE = DateTime.Now.AddDays(-14) };
        var recent = new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, ANALYSIS_DATE = DateTime.Now.AddDays(-12) };
        ApiFixture.Insert(old, recent);

        var log = await ErrorLog(() => Run("DeleteJobEventPerson", new { OrgId = org }));

        Assert.Equal(new[] { recent.ID }, ApiFixture.Read<T_BI_FORM_RUN_ANALYSIS>().Where(r => r.ORG_ID == org).Select(r => r.ID));
        Assert.Contains("待删除的考勤数量:1", log);
        Assert.Contains("剩余数量：X1", log);
    }

    /// <summary>
    /// The same cut, applied to the BILLING_TIME of T_BI_JOB_EVENT; the log gives 1 to delete and 1
    /// remaining.
    /// </summary>
    [Fact]
    public async Task DeleteJobeventDeletesJobEventsBilledBeforeThirteenDays()
    {
        var org = Guid.NewGuid();
        var recent = new T_BI_JOB_EVENT { ORG_ID = org, BILLING_TIME = DateTime.Now.AddDays(-12) };
        ApiFixture.Insert(recent, new T_BI_JOB_EVENT { ORG_ID = org, BILLING_TIME = DateTime.Now.AddDays(-14) });

        var log = await ErrorLog(() => Run("DeleteJobevent", new { OrgId = org }));

        Assert.Equal(new[] { recent.ID }, ApiFixture.Read<T_BI_JOB_EVENT>().Where(r => r.ORG_ID == org).Select(r => r.ID));
        Assert.Contains("待删除的量：1", log);
        Assert.Contains("剩余数量：1", log);
    }

    /// <summary>
    /// Only special steps count: plain adds nothing although it has a job. Crucial has two jobs and
    /// is linked to 矿山, and licensed has one job linked to 选矿, so those pairs count 2 and 1. Every
    /// other pair of production unit and step type is 0, with two rows per unit.
    /// </summary>
    [Fact]
    public async Task JobProfileCountsTheCrucialLicenceJobsOfSpecialStepsPerUnitAndStepType()
    {
        var org = Guid.NewGuid();
        var crucial = new T_HM_OPERATION_STEP { ORG_ID = org, IS_SPECIAL = true, STEP_TYPE = StepTypeEnum.关键作业 };
        var licensed = new T_HM_OPERATION_STEP { ORG_ID = org, IS_SPECIAL = true, STEP_TYPE = StepTypeEnum.许可作业 };
        var plain = new T_HM_OPERATION_STEP { ORG_ID = org, STEP_TYPE = StepTypeEnum.关键作业 };
        T_FO_CRUCIAL_LICENSE_JOB Job(T_HM_OPERATION_STEP step) => new() { ORG_ID = org, OPERATION_STEP_ID = step.ID };
        ApiFixture.Insert(crucial, licensed, plain, Job(crucial), Job(crucial), Job(licensed), Job(plain),
            new T_HM_OPERATION_LINK { ORG_ID = org, OPERATION_STEP_ID = crucial.ID, MineType = (int)FMProductionUnit.矿山 },
            new T_HM_OPERATION_LINK { ORG_ID = org, OPERATION_STEP_ID = licensed.ID, MineType = (int)FMProductionUnit.选矿 },
            new T_BI_JOB_PROFILE { ORG_ID = org, JobName = "旧" });

        await Run("JobProfile", new { OrgId = org });

        var rows = ApiFixture.Read<T_BI_JOB_PROFILE>().Where(r => r.ORG_ID == org).ToList();
        Assert.Equal(Enum.GetValues<FMProductionUnit>().Length * 2, rows.Count);
        Assert.All(rows, r => Assert.Equal((r.MineType, r.JobName) switch { (FMProductionUnit.矿山, "关键作业") => 2, (FMProductionUnit.选矿, "许可作业") => 1, _ => 0 }, r.RiskCount));
        Assert.Equal(2, rows.Count(r => r.MineType == FMProductionUnit.矿山));
    }
}
