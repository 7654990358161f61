using GG.Services.SubApps;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers
{
    /// <summary>
    /// GG's health in the form its sub-apps poll: {"healthCheck": {"status": true, "db_read": ...}},
    /// where db_read tells whether the database answers a read.
    /// </summary>
    [Route("/healthCheck")]
    public class HealthCheckController : ControllerBase
    {
        private readonly ISubAppsRepository _subAppsRepository;

        public HealthCheckController(ISubAppsRepository subAppsRepository)
        {
            _subAppsRepository = subAppsRepository ?? throw new ArgumentNullException(nameof(subAppsRepository));
        }

        [HttpGet]
        public IActionResult Get()
        {
            bool dbRead;
            try
            {
                dbRead = _subAppsRepository.GetSubApps().Any();
            }
            catch
            {
                dbRead = false;
            }

            return Ok(new { healthCheck = new { status = true, db_read = dbRead } });
        }
    }
}
