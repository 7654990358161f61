/*
 * Gets and sets the current ModeId on IModeService.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Logging;
using QuaraTix.Models.Modes;
using QuaraTix.Services.Mode;
using System;
using System.ComponentModel.DataAnnotations;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class ModeController : ControllerBase
    {
        private readonly IModeService _modeService;
        private readonly ILogger _logger;
        public ModeController(IModeService modeService, ILogger logger)
        {
            _modeService = modeService ?? throw new ArgumentNullException(nameof(modeService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpGet]
        public ModeId Get()
        {
            using (_logger.TimeAnalysis())
                return _modeService.ModeId;
        }

        [HttpPut("{id}")]
        public ModeId Set([Required] ModeId id)
        {
            using (_logger.TimeAnalysis())
            {
                _modeService.ModeId = id;
                return Get();
            }
        }
    }
}
