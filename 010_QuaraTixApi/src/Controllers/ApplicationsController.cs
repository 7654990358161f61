/*
 * Serves HTTP endpoints for listing, adding, updating, deleting and path-based adding of
 * Application records. Each action opens a disposable scope from the logger's TimeAnalysis, which
 * lasts until the action returns, and hands the work to the injected applications service. The
 * controller holds no state of its own beyond the two injected dependencies.
 */
using Microsoft.AspNetCore.Mvc;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Services.Interfaces;

using Newtonsoft.Json;

namespace QuaraTix.Api.Controllers
{
    /// <summary>
    /// The [Controller] token is replaced by the class name without its Controller suffix, so every
    /// action sits under /Applications.
    /// </summary>
    [Route("[Controller]")]
    public class ApplicationsController : ControllerBase
    {
        #region Variables

        private readonly IApplicationsService _applicationsService;
        private readonly ILogger              _logger;

        #endregion




        #region Constructors

        public ApplicationsController(IApplicationsService applicationsService, ILogger logger)
        {
            // Rejecting null here means no action can reach a null service or logger later.
            _applicationsService = applicationsService ?? throw new ArgumentNullException("applicationsService");
            _logger              = logger              ?? throw new ArgumentNullException("logger");
        }

        #endregion




        #region Methods

        [HttpGet]
        public IEnumerable<Application> Get()
        {
            using var _ = _logger.TimeAnalysis();
            return _applicationsService.GetApplications();
        }

        [HttpPost("{application}")]
        public Application Add(Application application)
        {
            using var _ = _logger.TimeAnalysis();
            return _applicationsService.InsertApplication(application);
        }

        [HttpPut("{application}")]
        public Application Set(Application application)
        {
            using var _ = _logger.TimeAnalysis();
            return _applicationsService.UpdateApplication(application);
        }

        /// <summary>
        /// The id segment must parse as a Guid; the response is a bodiless 200 after the service
        /// call returns.
        /// </summary>
        [HttpDelete("{id}")]
        public OkResult Remove(Guid id)
        {
            using var _ = _logger.TimeAnalysis();
            _applicationsService.DeleteApplication(id);
            return Ok();
        }

        [HttpPost("addByPath/{payload}")]
        public Application AddByPath(AddByPathPayload payload)
        {
            using var _ = _logger.TimeAnalysis();

            // Checked before the service call so a missing body fails fast.
            if (payload is null)
                throw new ArgumentNullException(nameof(payload), "payload parameter can't be null or empty");

            return _applicationsService.InsertNewGameFromPath(payload.Path);
        }

        #endregion




        #region Nested types

        public class AddByPathPayload
        {
            #region Properties

            /// <summary>
            /// Path is read from the JSON key "path" and marked as required for model validation.
            /// </summary>
            [Required]
            [JsonProperty("path")]
            public string Path { get; set; }

            #endregion
        }

        #endregion
    }
}
