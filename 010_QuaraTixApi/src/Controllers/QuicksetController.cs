/*
 * Gives read-only access to quickset state: the enabled flag, the selected profile and the list of
 * all profiles. No logger is injected, so unlike most controllers these actions run without a
 * TimeAnalysis scope, and every action is a GET.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraTix.Models.Quickset;
using QuaraTix.Services.Quickset;
using System;
using System.Collections.Generic;

namespace QuaraTix.Api.Controllers
{
    [ApiController]
    [Route("[Controller]")]
    public class QuicksetController : ControllerBase
    {
        private readonly IQuicksetService _quicksetService;
        public QuicksetController(IQuicksetService quicksetService)
        {
            _quicksetService = quicksetService ?? throw new ArgumentNullException(nameof(quicksetService));
        }

        [HttpGet("isEnabled")]
        public bool IsEnabled()
        {
            return _quicksetService.IsEnabled;
        }

        [HttpGet("selected")]
        public Profile GetSelectedProfile()
        {
            // Returns the service's SelectedProfile exactly as it is, without a lookup in
            // Profiles.
            return _quicksetService.SelectedProfile;
        }

        [HttpGet("profiles")]
        public IEnumerable<Profile> GetProfiles()
        {
            return _quicksetService.Profiles;
        }
    }
}
