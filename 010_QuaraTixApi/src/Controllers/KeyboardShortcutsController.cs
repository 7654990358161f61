/*
 * Reads and assigns keyboard shortcuts through IKeyboardShortcutService. GET returns the current
 * shortcuts. POST assigns a single shortcut from the JSON body and answers 204 with no content.
 * The render PUT assigns shortcuts for a shortcut type and a trigger string, asynchronously, and
 * returns the resulting list.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Logging;
using QuaraTix.Models.KeyboardShortcuts;
using QuaraTix.Services.KeyboardShortcuts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Type = QuaraTix.Models.KeyboardShortcuts.Type;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class KeyboardShortcutsController : ControllerBase
    {
        private readonly IKeyboardShortcutService _keyboardShortcutsService;
        private readonly ILogger _logger;
        public KeyboardShortcutsController(IKeyboardShortcutService keyboardShortcutsService, ILogger logger)
        {
            _keyboardShortcutsService = keyboardShortcutsService ?? throw new ArgumentNullException(nameof(keyboardShortcutsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpGet]
        public IEnumerable<KeyboardShortcut> Get()
        {
            using (_logger.TimeAnalysis())
                return _keyboardShortcutsService.GetShortcuts();
        }

        [HttpPost]
        public NoContentResult Post([FromBody] KeyboardShortcut shortcut)
        {
            using (_logger.TimeAnalysis())
            {
                // Shortcut is passed to the service as received, and no result is returned, hence
                // NoContent.
                _keyboardShortcutsService.AssignShortcut(shortcut);
                return NoContent();
            }
        }

        [HttpPut("render/{type}/{triggerData}")]
        public async Task<IEnumerable<KeyboardShortcut>> AssignRenderShortcuts(Type type, string triggerData)
        {
            // Because of the await, the scope is disposed only after the asynchronous assignment
            // finishes, not when the Task is first returned.
            using (_logger.TimeAnalysis())
                return await _keyboardShortcutsService.AssignRenderShortcutsAsync(type, triggerData);
        }
    }
}
