/*
 * Lists the presets of one virtual audio device. The configs returned by IConfigsService are
 * projected into Preset objects carrying the id, name, favorite flag and favorite position.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Presets;
using QuaraTix.Services.Configs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class PresetsController : ControllerBase
    {
        private readonly IConfigsService _configsService;
        private readonly ILogger _logger;
        public PresetsController(IConfigsService configsService, ILogger logger)
        {
            _configsService = configsService ?? throw new ArgumentNullException(nameof(configsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpGet("{vad}")]
        public IEnumerable<Preset> Get(VirtualAudioDevice vad)
        {
            using (_logger.TimeAnalysis())
                return _configsService.GetConfigs(vad).Select(config => new Preset(config.Id, config.Name, config.IsFavorite, config.FavoritePosition));
        }
    }
}
