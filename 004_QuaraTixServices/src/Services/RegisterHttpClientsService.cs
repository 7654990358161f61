/*
 * Registers the named HTTP clients in a shared repository and announces each successful
 * registration through HttpClientRegistered. RegisterHttpClients registers the fixed endpoints
 * together. The engine client is removed first, then registered on a background task once the
 * engine connection information reports ready and its certificate has been added. Adding a handler
 * immediately replays an event for the engine client if the repository already holds it, so late
 * subscribers still learn of it. UnRegisterHttpClients removes all five clients by name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;
using QuaraTix.Models.Events.SubApps;

namespace QuaraTix.Services.Services;

public class RegisterHttpClientsService : IRegisterHttpClientsService
{
	private readonly ILogger _logger;
	private readonly IHttpClientRepository _httpClientRepository;
	private readonly IApplicationConfigurationService _applicationConfigurationService;
	private readonly IApplicationRegistrationService _applicationRegistrationService;
	private readonly IRegisterServerCertificateService _registerServerCertificateService;
	private EventHandler<SubAppsEventArgs> _httpClientRegistered;
	/// <summary>
	/// Clients whose registration is replayed to new subscribers; only the engine client is listed.
	/// </summary>
	private static readonly string[] _clientWithNotification = { Constants.HttpClients.EngineClient };

	public RegisterHttpClientsService(
		ILogger logger,
		IHttpClientRepository httpClientRepository,
		IApplicationConfigurationService applicationConfigurationService,
		IApplicationRegistrationService applicationRegistrationService,
		IRegisterServerCertificateService registerServerCertificateService)
	{
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		_httpClientRepository =
			httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
		_applicationConfigurationService =
			applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
		_applicationRegistrationService = applicationRegistrationService ?? throw new ArgumentNullException(nameof(applicationRegistrationService));
		_registerServerCertificateService = registerServerCertificateService ?? throw new ArgumentNullException(nameof(registerServerCertificateService));
	}

	public event EventHandler<SubAppsEventArgs> HttpClientRegistered
	{
		add
		{
			if (value != null)
			{
				_httpClientRegistered += value;

				// The replay goes only to the newly added handler, not to handlers already
				// attached. A null handler is ignored and not added.
				foreach (var client in _clientWithNotification.Where(c => _httpClientRepository.DoesClientExist(c)))
				{
					value.Invoke(this, new SubAppsEventArgs(client));
				}
			}
		}
		remove => _httpClientRegistered -= value;
	}

	public void RegisterHttpClients()
	{
		using (_logger.TimeAnalysis())
		{
			// One try covers all four registrations. If an endpoint string is null or not a valid
			// URI, the Uri constructor throws and the clients after it are not registered.
			try
			{
				RegisterHttpClient(new Uri(_applicationConfigurationService.GGWebServerEndpoint), Constants.HttpClients.GGClient, secured: true);
				RegisterHttpClient(new Uri(_applicationConfigurationService.ConfigSharingEndpoint), Constants.HttpClients.ConfigSharingClient, secured: false);
				RegisterHttpClient(new Uri(_applicationConfigurationService.ConfigSharingCdnEndpoint), Constants.HttpClients.ConfigSharingCdnClient, secured: false);
				// Registered without a base URI.
				RegisterHttpClient(null, Constants.HttpClients.ExternalHttpClient, secured: false);
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "Unable to register http clients");
			}
		}
	}

	public void RegisterEngineClient()
	{
		// Removed first so each call registers the engine client from freshly fetched connection
		// information.
		_httpClientRepository.UnRegister(Constants.HttpClients.EngineClient);
		RegisterEngineHttpsClient();
	}

	public void UnRegisterHttpClients()
	{
		using (_logger.TimeAnalysis())
		{
			_httpClientRepository.UnRegister(Constants.HttpClients.GGClient);
			_httpClientRepository.UnRegister(Constants.HttpClients.EngineClient);
			_httpClientRepository.UnRegister(Constants.HttpClients.ConfigSharingClient);
			_httpClientRepository.UnRegister(Constants.HttpClients.ConfigSharingCdnClient);
			_httpClientRepository.UnRegister(Constants.HttpClients.ExternalHttpClient);
		}
	}

	private void RegisterEngineHttpsClient()
	{
		try
		{
			// The task is not awaited, so exceptions inside it are logged by its continuation
			// rather than these catch blocks; the method returns before the client is registered.
			Task.Run(async () =>
			{
				var engineInformation =
					await _applicationRegistrationService.GetEngineConnectionInformationsAsync()
						.ConfigureAwait(true);

				if (engineInformation != null)
				{
					if (engineInformation.IsReady)
					{
						// The certificate is added before the client is registered, so it is in
						// place by the time HttpClientRegistered is raised.
						_registerServerCertificateService.AddCertificate(engineInformation.SecretMetadata.EncryptedWebServerAddressCertText);
						// Uses https with the address from the metadata. secured is false here,
						// unlike for the GG client.
						RegisterHttpClient(
								new Uri("https://" + engineInformation.Metadata.EncryptedWebServerAddress),
								Constants.HttpClients.EngineClient, secured: false);
					}
					else
					{
						_logger.Information(
							"Engine is not yet ready for communication");
					}
				}
				else
				{
					_logger.Information(
						"Unable to register to engine client: No Engine connection information");
				}
			}).ContinueWith(t =>
			{
				// Runs only when the task faults, so t.Exception is set. Each inner exception is
				// logged at debug level before the aggregate is logged as an error.
				foreach (var exception in t.Exception.InnerExceptions)
				{
					_logger.Debug(exception, "RegisterEngineHttpsClient inner exception");
				}

				_logger.Error(t.Exception, "Unable to register to engine client");
			}, TaskContinuationOptions.OnlyOnFaulted);
		}
		catch (AggregateException aggregateException)
		{
			foreach (var exception in aggregateException.InnerExceptions)
			{
				_logger.Debug(exception, "RegisterEngineHttpsClient inner exception");
			}

			_logger.Error(aggregateException, "Unable to register to engine client");
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "Unable to register to engine client: cannot process Engine certificate");
		}
	}

	private void RegisterHttpClient(Uri uri, string clientName, bool secured)
	{
		_logger.Debug($"Add an http client {clientName} - {uri} - {secured}");
		// The Debug line is logged even for refused registrations. For the engine client, this
		// runs on the background task, so subscribers are invoked on that thread.
		var clientRegistered = _httpClientRepository.Register(clientName, uri, secured);

		if (clientRegistered)
		{
			// Raised only when the repository reports that the registration succeeded.
			_httpClientRegistered?.Invoke(this, new SubAppsEventArgs(clientName));
		}
	}
}
