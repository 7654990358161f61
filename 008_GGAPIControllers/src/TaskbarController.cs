/*
 * Exposes HTTP endpoints that forward taskbar requests to the injected taskbar service: setting or
 * clearing a keyed context menu item, showing a notification, and changing the tray icon status.
 * Each action follows the same order: reject a null payload, check model state, call the service,
 * and map the outcome to a status code. Argument errors, including the null checks, are caught and
 * returned as 422 with the exception message. A false result from the service becomes a 500 with
 * an error body. The payload records at the end define the JSON each action accepts.
 */
using GG.API.Models;
using GG.Models.Taskbar;
using GG.Services.Taskbar;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json.Serialization;

namespace GG.API.Controllers
{
    /// <summary>
    /// Expoing the API to manage the taskbar
    /// </summary>
    [Route("/")]
    public class TaskbarController : ControllerBase
    {
        private readonly ITaskbarService _taskbarService;

        public TaskbarController(ITaskbarService taskbarService)
        {
            _taskbarService = taskbarService ?? throw new ArgumentNullException(nameof(taskbarService));
        }

        /// <summary>
        /// api that is called to set a context menu item
        /// </summary>
        [Route("taskbar/setMenu")]
        [HttpPost]
        public IActionResult SetMenu([FromBody]SetMenuPayload payload)
        {
            // ArgumentNullException derives from ArgumentException, so the null checks below fall
            // into the same catch and yield 422 rather than a 500.
            try
            {
                ArgumentNullException.ThrowIfNull(payload, nameof(payload));
                // The nested menu item is checked too, since the service call below passes it on
                // directly.
                ArgumentNullException.ThrowIfNull(payload.Item);

                if (!ModelState.IsValid)
                {
                    // Thrown rather than returned so the invalid-model case shares the 422 path in
                    // the catch below.
                    throw new ArgumentException($"Invalid data in taskbar/setMenu API");
                }

                // SetContextMenu reports success only as a bool; false becomes a 500 with a
                // generic message and no further detail from the service.
                if (!_taskbarService.SetContextMenu(payload.Key, payload.Item))
                {
                    ErrorResponse response = new ErrorResponse
                    {
                        Error = $"Error setting Taskbar Context Menu"
                    };

                    return StatusCode(StatusCodes.Status500InternalServerError, response);
                }

                return Ok();
            }
            catch (ArgumentException argException)
            {
                return UnprocessableEntity(argException.Message);
            }
        }

        /// <summary>
        ///  api that is called to clear a context menu item
        /// </summary>
        [Route("taskbar/clearMenu")]
        [HttpPost]
        public IActionResult ClearMenu([FromBody]ClearMenuPayload payload)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(payload, nameof(payload));

                if (!ModelState.IsValid)
                {
                    throw new ArgumentException($"Invalid data in taskbar/clearMenu API");
                }

                // Clearing needs only the key; the same false-to-500 mapping as SetMenu applies.
                if (!_taskbarService.ClearContextMenu(payload.Key))
                {
                    ErrorResponse response = new ErrorResponse
                    {
                        Error = $"Error clearing Taskbar Context Menu"
                    };

                    return StatusCode(StatusCodes.Status500InternalServerError, response);
                }

                return Ok();
            }
            catch (ArgumentException argException)
            {
                return UnprocessableEntity(argException.Message);
            }
        }

        /// <summary>
        /// Posts a taskbar display notification
        /// </summary>
        [Route("notification")]
        [HttpPost]
        public IActionResult Notification([FromBody]DisplayNotificationPayload payload)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(payload, nameof(payload));

                if (!ModelState.IsValid)
                {
                    throw new ArgumentException($"Invalid data in taskbar notification API");
                }

                // OnClickMode is passed through as a raw int with no range check here, so its
                // meaning is left to the service.
                if (!_taskbarService.DisplayNotification(payload.Title, payload.Text, payload.OnClickMode))
                {
                    ErrorResponse response = new ErrorResponse
                    {
                        Error = $"Error posting taskbar display notification"
                    };

                    return StatusCode(StatusCodes.Status500InternalServerError, response);
                }

                return Ok();
            }
            catch (ArgumentException argException)
            {
                return UnprocessableEntity(argException.Message);
            }
        }

        /// <summary>
        /// Posts a taskbar icon status change notification
        /// </summary>
        [Route("taskbar/icon")]
        [HttpPost]
        public IActionResult Icon([FromBody] SetIconPayload payload)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(payload, nameof(payload));

                if (!ModelState.IsValid)
                {
                    throw new ArgumentException($"Invalid data in taskbar notification API");
                }

                // Maps the recording flag to a numeric state: isRecording true gives 1, and false
                // leaves the default 0.
                int taskbarState = 0;

                if (payload.IsRecording)
                {
                    taskbarState = 1;
                }

                // Unlike the other actions, this one does not check the service result, so any
                // payload that passes validation gets 200.
                _taskbarService.SetTaskBarStatus(taskbarState, payload.HoverText);

                return Ok();
            }
            catch (ArgumentException argException)
            {
                return UnprocessableEntity(argException.Message);
            }
        }

        #region Structs

        /// <summary>
        /// Body for /taskbar/setMenu, read from the JSON fields key and menuItem.
        /// </summary>
        public record SetMenuPayload
        {
            [JsonPropertyName("key")]
            public required string Key { get; set; }

            [JsonPropertyName("menuItem")]
            public required MenuItem Item { get; set; }
        }

        public record ClearMenuPayload
        {
            [JsonPropertyName("key")]
            public required string Key { get; set; }
        }

        /// <summary>
        /// Body for /notification; onClickMode arrives as a plain number.
        /// </summary>
        public record DisplayNotificationPayload
        {
            [JsonPropertyName("title")]
            public required string Title { get; set; }

            [JsonPropertyName("text")]
            public required string Text { get; set; }

            [JsonPropertyName("onClickMode")]
            public required int OnClickMode { get; set; }
        }

        /// <summary>
        /// Body for /taskbar/icon; hoverText goes to the service unchanged, alongside the state
        /// derived from isRecording.
        /// </summary>
        public record SetIconPayload
        {
            [JsonPropertyName("hoverText")]
            public required string HoverText { get; set; }

            [JsonPropertyName("isRecording")]
            public required bool IsRecording { get; set; }
        }

        #endregion Structs
    }
}
