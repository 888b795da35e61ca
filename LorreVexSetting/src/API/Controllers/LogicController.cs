/*
 * Serves read-only HTTP GET endpoints under api/v1 for logic settings. The category route checks
 * the path segment against the LogicCategory enumeration and returns 400 listing the valid names
 * when it fails. Both routes pass the read to the injected query service and wrap its result in
 * 200 OK.
 */
using LorreVex.Setting.API.DTO;
using LorreVex.Setting.API.Queries;
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Share.API.Application.Commands;
using LorreVex.Share.Domain;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace LorreVex.Setting.API.Controllers;

[Route("api/v1")]
[ApiController]
public class LogicController : ControllerBase
{
    private readonly ICommandDispatcher _commandDispatcher;
    private readonly ILogicQueries _queries;
    private readonly ILogger<LogicController> _logger;

    /// <summary>
    /// Each dependency is required; a null one fails construction with ArgumentNullException
    /// instead of failing later inside an action.
    /// </summary>
    public LogicController(ICommandDispatcher commandDispatcher, ILogicQueries queries, ILogger<LogicController> logger)
    {
        _commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        _queries = queries ?? throw new ArgumentNullException(nameof(queries));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }


    [Route("logics/{category}")]
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<Logic>), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    public async Task<ActionResult<IEnumerable<Logic>>> GetLogics([FromRoute] string category)
    {
        LogicCategory logicCategory = null;
        try
        {
            // The parsed value only gates the request; the query below still receives the raw
            // route string.
            logicCategory = Enumeration.FromDisplayName<LogicCategory>(category);
        }
        catch (InvalidOperationException)
        {
            // Each valid name is quoted and comma-joined, so names X and Y appear as 'X', 'Y' in
            // the message.
            return BadRequest($"Unknown category. Valid categories are any of the following {string.Join(", ", Enumeration.GetAll<LogicCategory>().Select(x => $"'{x.Name}'"))}.");
        }

        return Ok(await _queries.GetLogics(category, null));
    }


    [Route("simpleGroupingLogics")]
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<Logic>), (int)HttpStatusCode.OK)]
    public async Task<ActionResult<IEnumerable<Logic>>> GetSimpleGroupingLogics()
    {
        return Ok(await _queries.GetSimpleGroupingLogics(null));
    }
}
