using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.DtoModels;
using NORNEZA.SendMessage;
using NORNEZA.Utility;
using NORNEZA.WebApi.Areas.POWER.Models;
using NORNEZA.WebApi.Controllers.Api.BS;
using NORNEZA.WebApi.Models;
using AutoMapper;
using AutoMapper.Internal;
using log4net.Util.TypeConverters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Record;
using NPOI.OpenXmlFormats.Dml;
using NPOI.SS.Formula.Functions;
using NPOI.SS.Formula.PTG;
using NPOI.SS.UserModel;
using NPOI.Util;
using NPOI.XSSF.UserModel;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using SendMessage;
using System;
using System.Linq.Expressions;
using System.Numerics;
using System.Security.Cryptography;
using NORNEZA.BaseData.Domain.Entities.BD;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.RM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility.Verification;
using NORNEZA.Data.Migrations.Migrations;
using NORNEZA.BaseData.Domain.Entities.BI;
using NPOI.HPSF;
using NORNEZA.MS.Domain.Entities.PI;
using NORNEZA.MS.Domain.Entities.CM;
using Microsoft.Extensions.Configuration.UserSecrets;
using NORNEZA.MS.Domain.Entities.SP;
using NORNEZA.MS.Domain.Entities.BMP;
using NORNEZA.FM.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.PR;
using NORNEZA.MS.Domain.Entities.BP;
using NORNEZA.MS.Domain.Entities.PP;
using System.Text.Json;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
    }

    /// <summary>
    /// Holds one pairing of a department with a reported risk item. Only property storage is
    /// defined here, so nothing checks or fills the values; an instance starts with both GUIDs as
    /// Guid.Empty and the name as null.
    /// </summary>
    public class RiskInfo
    {
        /// <summary>
        /// Guid.Empty here is not rejected, so code reading the record cannot rely on this field
        /// naming a real department.
        /// </summary>
        public Guid DEPARTMENT_ID { get; set; }
        public string DEPARTMENT_NAME { get; set; }
        /// <summary>
        /// Holds the risk item's ID; no rule here ties it to the department above.
        /// </summary>
        public Guid ContentID { get; set; }
    }
}
