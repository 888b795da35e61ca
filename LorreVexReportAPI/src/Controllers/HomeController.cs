/*
 * Sends requests for the index action to the Swagger UI.
 */
using Microsoft.AspNetCore.Mvc;

namespace LorreVex.Report.API.Controllers;

public class HomeController : Controller
{
    public IActionResult Index()
    {
        return new RedirectResult("~/swagger");
    }
}
