using NORNEZA.BaseData.Api;
using NORNEZA.BaseData.Application.IServices;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IRepositories;
using NORNEZA.BaseData.Service;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities;
using NORNEZA.MS.Domain.Entities.FK;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.MS.Domain.Entities.SC.FM;
using NORNEZA.MS.Domain.Entities.SC.ST;
using NORNEZA.MS.Domain.Entities.WL;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.MS.Domain.Enums.SC;
using NORNEZA.MS.Domain.IRepositories;
using NORNEZA.MS.Services;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using NPOI.HPSF;
using NPOI.SS.Formula;
using NPOI.Util;
using System.Security.Cryptography;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    { 
    }
}
