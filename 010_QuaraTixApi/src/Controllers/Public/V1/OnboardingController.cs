namespace QuaraTix.Api.Controllers.Public.V1
{
	using System;

	using Microsoft.AspNetCore.Mvc;

	using QuaraTix.Logging;
	using QuaraTix.Services.Onboarding;

	/// <summary>
	/// 	A SONAR onboarding API.
	/// </summary>
	[Route("v1/[Controller]")]
	[ApiController]
	public class OnboardingController : ControllerBase
	{
		/// <summary>
		/// The onboarding service.
		/// </summary>
		private readonly IOnboardingService _onboardingService;

		/// <summary>
		/// 	Instance of the logger, used to track information
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>Initializes a new instance of the <see cref="OnboardingController"/> class.</summary>
		/// <param name="onboardingService">The onboarding service.</param>
		/// <exception cref="ArgumentNullException">Must initialize the onboardingService</exception>
		public OnboardingController(
			IOnboardingService onboardingService,
			ILogger logger
		)
		{
			// Both dependencies are checked here so a missing registration fails when the
			// controller is built.
			this._onboardingService = onboardingService ?? throw new ArgumentNullException(nameof(onboardingService));
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>Configures this object.</summary>
		/// <returns>An ActionResult.</returns>
		[HttpPut("configure")]
		public NoContentResult Configure()
		{
			using (this._logger.TimeAnalysis())
			{
				// Configuring the redirections changes state, so this route uses PUT and returns
				// 204 with no body.
				this._onboardingService.ConfigureRedirections();
				return this.NoContent();
			}
		}
	}
}
