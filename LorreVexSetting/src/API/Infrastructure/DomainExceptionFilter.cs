using LorreVex.Setting.API.Application.CustomizeTable;
using LorreVex.Setting.Domain.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace LorreVex.Setting.API.Infrastructure
{
    /// <summary>
    /// Answers a request that broke a domain rule or brought a table that cannot be imported with
    /// 400 and the reason, as the controllers declare.
    /// </summary>
    public class DomainExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            if (context.Exception is SettingDomainException or CustomizeTableImportException)
            {
                context.Result = new BadRequestObjectResult(context.Exception.Message);
                context.ExceptionHandled = true;
            }
        }
    }
}
