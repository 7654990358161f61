/*
 * Serves the classic redirection list over HTTP and lets callers set or clear the device id of one
 * redirection, or set one device id on all render redirections; each action hands the work to the
 * redirection service inside a timing scope from the logger.
 */
using QuaraTix.Logging;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Redirections;

using Microsoft.AspNetCore.Mvc;

namespace QuaraTix.Api.Controllers;

[ApiController]
[Route("[Controller]")]
public class ClassicRedirectionsController : ControllerBase
{
    private readonly IClassicRedirectionService _classicRedirectionService;
    private readonly ILogger _logger;

    public ClassicRedirectionsController(IClassicRedirectionService classicRedirectionService, ILogger logger)
    {
        // Both dependencies are required, so a missing registration throws when the controller is
        // built rather than on the first request.
        _classicRedirectionService = classicRedirectionService ?? throw new ArgumentNullException(nameof(classicRedirectionService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    [HttpGet]
    public IEnumerable<ClassicRedirection> Get()
    {
        using (_logger.TimeAnalysis())
        {
            return _classicRedirectionService.ClassicRedirections;
        }
    }

    [HttpPut("{id}/deviceId/{deviceId}")]
    public ClassicRedirection SetDevice(RedirectionId id, string deviceId)
    {
        using (_logger.TimeAnalysis())
        {
            return _classicRedirectionService.SetDeviceId(id, deviceId);
        }
    }

    /// <summary>
    /// Routing prefers the literal "render" segment over the "{id}" parameter, so PUT
    /// render/deviceId/x reaches this action and not SetDevice.
    /// </summary>
    [HttpPut("render/deviceId/{deviceId}")]
    public IEnumerable<ClassicRedirection> SetRenderDevices(string deviceId)
    {
        using (_logger.TimeAnalysis())
        {
            return _classicRedirectionService.SetRenderRedirectionsDeviceId(deviceId);
        }
    }

    [HttpDelete("{id}/deviceId")]
    public ClassicRedirection RemoveDevice(RedirectionId id)
    {
        using (_logger.TimeAnalysis())
        {
            // Clearing reuses SetDevice with a null device id, so removal goes through the same
            // service call and opens a second timing scope inside this one.
            return SetDevice(id, null!);
        }
    }
}
