/*
 * Reacts to failures reported by the classic redirection service, once Register has subscribed its
 * handler to RedirectionFailed; UnRegister removes it. A device-invalidated error starts up to
 * five attempts to re-enable the failed redirection. A Game redirection error throws, and any
 * other error is only logged.
 */
namespace QuaraTix.Services.Redirections;

using QuaraTix.Models;
using QuaraTix.Models.Events.RedirectionError;
using QuaraTix.Models.Redirection;
using QuaraTix.Logging;

/// <summary>
/// Handles classic redirection error.
/// </summary>
public class ClassicRedirectionErrorService : IClassicRedirectionErrorService
{
	private const int DefaultMaxRetryCount = 5;
	private readonly IClassicRedirectionService _redirectionService;
	private readonly QuaraTix.Logging.ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClassicRedirectionErrorService"/> class.
    /// </summary>
    /// <param name="redirectionService">The classic redirection service.</param>
    /// <param name="logger">The logger.</param>
    public ClassicRedirectionErrorService(IClassicRedirectionService redirectionService, QuaraTix.Logging.ILogger logger)
	{
		_redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	/// <summary>
	/// Registers to the redirection service.
	/// </summary>
	public void Register()
	{
		using(_logger.TimeAnalysis())
		{
			// Each call adds another subscription, so two Register calls without an UnRegister
			// make the handler run twice per failure.
			_redirectionService.RedirectionFailed += OnRedirectionError;
		}
	}
	/// <summary>
	/// Unregisters from the redirection service.
	/// </summary>
	public void UnRegister()
	{
		using(_logger.TimeAnalysis())
		{
			_redirectionService.RedirectionFailed -= OnRedirectionError;
		}
	}

	private void OnRedirectionError(object sender, RedirectionErrorEventArgs e)
	{
		if (e.Redirection == RedirectionId.Game)
		{
			// Thrown inside the event handler, so it propagates to the code that raised
			// RedirectionFailed.
			throw new ArgumentException("Game redirection error cannot be handled");
		}

		if (e.RoutingError == RoutingError.AUDCLNT_E_DEVICE_INVALIDATED)
		{
			OnDeviceInvalidated(e.Redirection);
			return;
		}

		_logger.Warning($"Unhandled redirection error {e.RoutingError}");
	}

	private void OnDeviceInvalidated(RedirectionId redirection)
	{
		var retriesLeft = DefaultMaxRetryCount;
		// The condition is checked before every attempt, so an already enabled redirection gets no
		// SetEnabled call. For example, if two attempts throw and the third succeeds, the loop
		// sleeps 200 ms in total and leaves retriesLeft at 2.
		while(retriesLeft > 0 && _redirectionService.IsEnabled(redirection) == false)
		{
			try
			{
				_redirectionService.SetEnabled(redirection, isEnabled: true);
			}
			catch (Exception)
			{
				// The pause follows only a thrown exception; a call that returns normally is
				// retried at once.
				Thread.Sleep(100);
			}
			finally
			{
				retriesLeft--;
			}
		}

		if (retriesLeft == 0)
		{
			_logger.Warning($"{redirection} redirection has failed to restart after {DefaultMaxRetryCount} attempts");
		}
	}
}
