using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enum;
using NORNEZA.BaseData.Domain.IRepositories.FM;
using NORNEZA.BaseData.Services.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Dto;
using NORNEZA.MS.Domain.Dto.BS;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.SE;
using NORNEZA.MS.Domain.Enum.BI;
using NORNEZA.MS.Domain.Enum.FO;
using NORNEZA.MS.Domain.IRepositories.BI;
using NORNEZA.MS.Domain.IRepositories.BS;
using NORNEZA.MS.Domain.IRepositories.FM;
using NORNEZA.MS.Domain.IRepositories.FO;
using NORNEZA.MS.Domain.IRepositories.SE;
using NORNEZA.MS.Domain.IServices.BS;
using NORNEZA.MS.Domain.IServices.FM;
using NORNEZA.MS.Domain.IServices.FO;
using NORNEZA.MS.Domain.IServices.SE;
using NORNEZA.MS.Domain.Statics;
using NORNEZA.MS.Dtos.FM;
using NORNEZA.MS.DtosExport.FO;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 系统管理基础信息，如一些配置表的获取
    /// </summary>
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {

    }
}
