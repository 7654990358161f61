/*
 * Turns render link-all on and off through ILinkAllService. Link sets IsRenderLinkAllEnabled to
 * true and then awaits Link for the source role, returning its LinkAllData. Unlink only clears the
 * flag and returns it read back. It makes no other service call.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.LinkAll;
using QuaraTix.Services.LinkAll;
using System;
using System.Threading.Tasks;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class LinkAllController : ControllerBase
    {
        private readonly ILinkAllService _linkAllService;
        private readonly ILogger _logger;
        public LinkAllController(ILinkAllService linkAllService, ILogger logger)
        {
            _linkAllService = linkAllService ?? throw new ArgumentNullException(nameof(linkAllService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpGet("isRenderLinkAllEnabled")]
        public bool IsRenderLinkAllEnabled()
        {
            using (_logger.TimeAnalysis())
                return _linkAllService.IsRenderLinkAllEnabled;
        }

        [HttpPut("link/{sourceRole}")]
        public async Task<LinkAllData> Link(DeviceRole sourceRole)
        {
            using (_logger.TimeAnalysis())
            {
                // The flag is set before Link runs, so it is already true during linking and stays
                // true if Link throws.
                _linkAllService.IsRenderLinkAllEnabled = true;
                return await _linkAllService.Link(sourceRole);
            }
        }

        [HttpPut("unlink")]
        public bool Unlink()
        {
            using (_logger.TimeAnalysis())
            {
                _linkAllService.IsRenderLinkAllEnabled = false;
                // Read back from the service rather than returning a literal false.
                return _linkAllService.IsRenderLinkAllEnabled;
            }
        }
    }
}
