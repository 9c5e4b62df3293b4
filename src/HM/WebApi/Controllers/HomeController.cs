/*
 * Exposes two GET endpoints under the Home route: Index returns a fixed text string, and
 * AsyncGetLog returns a JSON object holding a true result flag, a fixed message and the current
 * server time as text.
 */
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;

using Microsoft.AspNetCore.Mvc;

using System;

namespace NORNEZA.HM.WebApi.Controllers
{
    [Route("Home")]
    public class HomeController : Controller
    {
        string AppContent;
        [HttpGet]
        [Route("Index")]
        public string Index()
        {
            return "APT接口平台PP";
        }
        [HttpGet]
        [Route("AsyncGetLog")]
        public IActionResult AsyncGetLog(int id)
        {
            return new JsonResult(new
            {
                result = true,
                message = "AOP AsyncActionFilter 测试",
                dataValue = DateTime.Now.ToString()
            });
        }
    }
}
