using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Services.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 系统管理基础信息，如一些配置表的获取
    /// </summary>
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {

    }
}
