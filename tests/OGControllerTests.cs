/*
 * Seeds a related party that has a responsible user, plus three items that fall due three months
 * from today: an agreement, a qualification detail and a certified person. It adds one agreement
 * due a day later and a second party with no user, posts OGTask, and expects exactly one reminder
 * for each due item of the first party.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.OG;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class OGControllerTests(ApiFixture api)
{
    [Fact]
    public async Task OGTaskRemindsTheRelatedPartyOfEachValidityEndingInThreeMonths()
    {
        var org = Guid.NewGuid();
        // The due day is today plus three calendar months, at midnight.
        var due = DateTime.Now.Date.AddMonths(3);
        // A day that yesterday's run reached too (28 February from both 29 and 30 November) was
        // that run's to remind of: today's has nothing new.
        if (DateTime.Now.Date.AddDays(-1).AddMonths(3) == due) return;
        var user = new T_FM_USER { ORG_ID = org, NAME = "李四" };
        var related = new T_OG_RELATED { ORG_ID = org, NAME = "甲建设", USER_ID = user.ID };
        var qualification = new T_OG_RELATED_QUALIFICATION { ORG_ID = org, RELATED_ID = related.ID };
        var item = new T_OG_QUALIFICATION_ITEM { ORG_ID = org, NAME = "安全生产许可证" };
        var agreement = new T_OG_RELATED_AGREEMENT { ORG_ID = org, NAME = "施工合同", RELATED_ID = related.ID, END_TIME = due };
        // The validity ends nine hours into the due day yet still counts, so the job matches on
        // the date rather than the exact time.
        var detail = new T_OG_RELATED_QUALIFICATION_DETAIL { ORG_ID = org, QUALIFICATION_ID = qualification.ID, ITEM_ID = item.ID, VALID_PERIOD = due.AddHours(9) };
        var person = new T_OG_RELATED_USER { ORG_ID = org, NAME = "王五", CERTIFICATE_NAME = "电工", RELATED_ID = related.ID, VALIDITY_TIME = due };
        // The agreement ending a day after the due day must get no task, which the exact id list
        // below shows.
        ApiFixture.Insert(user, related, qualification, item, agreement, detail, person,
            new T_OG_RELATED_AGREEMENT { ORG_ID = org, NAME = "后到期", RELATED_ID = related.ID, END_TIME = due.AddDays(1) });
        // A contractor without a responsible user has no one to remind and is passed over.
        var unassigned = new T_OG_RELATED { ORG_ID = org, NAME = "乙运输" };
        ApiFixture.Insert(unassigned, new T_OG_RELATED_AGREEMENT { ORG_ID = org, NAME = "运输合同", RELATED_ID = unassigned.ID, END_TIME = due });

        var result = await api.Post("/api/PP/OGController/OGTask", new { OrgId = org });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var tasks = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).ToList();
        // Both sides are sorted by id so the comparison does not depend on the order the tasks
        // were written in.
        Assert.Equal(new[] { agreement.ID, detail.ID, person.ID }.OrderBy(i => i), tasks.Select(t => t.SOURCE_DATA_ID.Value).OrderBy(i => i));
        // Every reminder goes to the responsible user, carrying that user's name, form code PF135
        // and notice type 2, and is due tomorrow.
        Assert.All(tasks, t => Assert.Equal((user.ID, "李四", "PF135", 2, DateTime.Now.Date.AddDays(1)), (t.USER_ID, t.USER_NAME, t.SOURCE_FORMCODE, t.NOTICE_TYPE, t.TASK_ENDDT)));
        // The person reminder's title is built from the party name, the person's name, the
        // certificate name and the due date in short form.
        Assert.Equal("相关方《甲建设》人员信息表中王五的电工证书将于" + due.ToShortDateString() + "到期，请及时处理！", tasks.Single(t => t.SOURCE_DATA_ID == person.ID).NOTICE_TITLE);
        Assert.StartsWith("相关方《甲建设》资质情况表中的安全生产许可证将于", tasks.Single(t => t.SOURCE_DATA_ID == detail.ID).NOTICE_TITLE);
    }
}
