/*
 * Adds an empty part to the FMController partial class and defines RiskInfo, a plain holder that
 * pairs a department's ID and name with a content ID.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualBasic;
using System;
using System.Linq.Expressions;
using System.Numerics;
using System.Security.Cryptography;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using Microsoft.Extensions.Configuration.UserSecrets;
using NORNEZA.MS.Domain.Entities.PP;
using System.Text.Json;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
    }

    /// <summary>
    /// Has no constructor, logic or validation, and every property is publicly settable, so it can
    /// be filled with an object initializer.
    /// </summary>
    public class RiskInfo
    {
        public Guid DEPARTMENT_ID { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public string DEPARTMENT_NAME { get; set; }
        public Guid ContentID { get; set; }
    }
}
