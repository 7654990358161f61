/*
 * Keeps the signed-in Sonar user in the User property and raises LoggedIn and LoggedOut as the GG
 * web socket reports changes. The constructor resolves the GG HTTP client and blocks on a GET of
 * /user to seed User, which becomes an empty User on any failure. Only after that does it register
 * the two socket events, so the handlers always compare against an existing User. The login
 * handler replaces User when a different non-empty Uuid arrives. The logout handler raises
 * LoggedOut for the current Uuid and then resets User, and Dispose unregisters the same event
 * list.
 */
namespace QuaraTix.Services.Services
{
	using System;
	using System.Collections.Generic;
	using System.Net.Http;
	using System.Threading.Tasks;

	using Constants;
	using HttpClients;

    using Models.Events.User;
    using Models.Socket;
    using Models.User;

    using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	using Logging;

	using Interfaces;

	/// <summary>
	/// User service. Manages the current signed in user for Sonar.
	/// </summary>
	public class UserService :
        IUserService,
        IDisposable
    {
        private const string GgUserUri = "/user";

        /// <summary>
        /// Evaluates to "QuaraTix.UserService.LoggedIn"; the logout id follows the same pattern.
        /// </summary>
        private const string EventUserLoggedInRegistrationId = nameof(QuaraTix) + "." + nameof(UserService) + "." + nameof(LoggedIn);
        private const string EventUserLoggedOutRegistrationId = nameof(QuaraTix) + "." + nameof(UserService) + "." + nameof(LoggedOut);
        private const string EventUserLoggedIn = "EVENT_USER_LOGGED_IN";
        private const string EventUserLoggedOut = "EVENT_USER_LOGGED_OUT";

        /// <summary>
        /// Relative URI for the user endpoint, built once and shared by all instances.
        /// </summary>
        private static readonly Uri _ggUserUri = new Uri(GgUserUri, UriKind.Relative);

        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly IHttpClient _httpClient;
        private readonly ILogger _logger;
        private readonly List<GGWebSocketEvent> _ggEvents = new List<GGWebSocketEvent>();

		/// <summary>
		/// Backing delegate for LoggedIn, needed because its add accessor also replays the current
		/// user. LoggedOut is a plain field-like event with no such replay.
		/// </summary>
		private EventHandler<UserEventArgs> _loggedInEventHandlers;

        private bool _disposedValue;

		/// <summary>
		/// Gets the current user for Sonar.
		/// </summary>
		public User User { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="UserService"/> class.
		/// </summary>
		/// <param name="ggWebSocketService">The GG web socket service used to communicate with Sonar.</param>
		/// <param name="httpClientRepository">The http client repository used for requests.</param>
		/// <param name="logger">The logger used to log events.</param>
		public UserService(IGGWebSocketService ggWebSocketService, IHttpClientRepository httpClientRepository, ILogger logger)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), "Can't be null");
            if (httpClientRepository == null)
            {
                throw new ArgumentNullException(nameof(httpClientRepository), "Can't be null");
            }

			_logger = logger ?? throw new ArgumentNullException(nameof(logger), "Can't be null");

			_httpClient = httpClientRepository.Resolve(HttpClients.GGClient) ?? throw new InvalidOperationException($"Http client \"{HttpClients.GGClient}\" is unavailable");

            _ggEvents.Add(new GGWebSocketEvent(EventUserLoggedIn, EventUserLoggedInRegistrationId, OnGgWebSocketLoggedInEventHandler));
            _ggEvents.Add(new GGWebSocketEvent(EventUserLoggedOut, EventUserLoggedOutRegistrationId, OnGgWebSocketLoggedOutEventHandler));

            // Result blocks the constructor until the request and parsing finish. User is assigned
            // before RegisterEvents, so socket handlers never run against an unset User.
            User = GetGgUserInfoAsync().Result;

            _ggWebSocketService.RegisterEvents(_ggEvents);
        }

		/// <summary>
		/// Fired when a user has logged in.
		/// </summary>
		public event EventHandler<UserEventArgs> LoggedIn
        {
            add
            {
                // The new subscriber is added to the list. When a user with a non-empty Uuid is
                // already known, it is also called at once with that Uuid, so it does not have to
                // wait for the next login event.
                _loggedInEventHandlers += value;

                if (User.Uuid.HasValue && User.Uuid != Guid.Empty)
                {
                    if (User.Uuid.HasValue)
                    {
						value?.Invoke(this, new UserEventArgs(User.Uuid.Value));
                    }
                }
            }
            remove => _loggedInEventHandlers -= value;
        }

        /// <summary>
        /// Fired when a user has logged out.
        /// </summary>
        public event EventHandler<UserEventArgs> LoggedOut;

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects)
                    _ggWebSocketService.UnregisterEvents(_ggEvents);
                }

                _disposedValue = true;
            }
        }

		/// <summary>
		/// Never returns null. A failed status, missing content, an HTTP error or a JSON error is
		/// logged and falls through to a new empty User. A response without a user object falls
		/// through the same way, without a log entry.
		/// </summary>
		private async Task<User> GetGgUserInfoAsync()
		{
			try
			{
				var result = await _httpClient.GetAsync(_ggUserUri).ConfigureAwait(false);
				if (!result.IsSuccessStatusCode)
				{
					_logger.Error($"Can't get user information: {result.ReasonPhrase}");
				}
				else if (result.Content == null)
				{
					_logger.Error("No user content");
				}
				else
				{
					var responseString = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
					var userDataRoot = JsonConvert.DeserializeObject<UserDataRoot>(responseString);

					if (userDataRoot?.User != null)
					{
						return userDataRoot.User;
					}
				}
			}
			catch (HttpRequestException e)
			{
				_logger.Error(e, "Can't get user information");
			}
            catch (JsonException e)
            {
                _logger.Error(e, "Can't convert user data to model");
            }

			return new User();
        }

		private void OnGgWebSocketLoggedInEventHandler(object data)
		{
			if (!(data is JObject jObject))
			{
				_logger.Error($"Unexpected login event data: {data}");

				return;
			}

			User user;

			try
			{
				user = jObject.ToObject<User>();
			}
			catch (JsonSerializationException e)
			{
				_logger.Error(e, $"Unexpected login event data format: {data}");

				return;
			}

            // A login replaces User only when its Uuid is set, non-empty and different from the
            // current one. A repeated login by the same user, or one without a Uuid, ends at the
            // debug message below without raising LoggedIn.
            if (user.Uuid.HasValue && user.Uuid != Guid.Empty)
            {
                if (user.Uuid != User.Uuid)
                {
                    User = user;

                    _logger.Debug($"User has logged in: {User.Uuid}, {User.Name}, {User.Email}");
                    // Subscribers are invoked after User is updated, so reading User inside a
                    // handler gives the new user.
                    _loggedInEventHandlers?.Invoke(this, new UserEventArgs(user.Uuid.Value));

                    return;
                }
            }

            _logger.Debug("A user has logged in with no available information");
		}

		private void OnGgWebSocketLoggedOutEventHandler(object data)
		{
            // Logout events are ignored while the current User does not report being logged in,
            // before the payload is inspected.
            if (!User.LoggedIn)
            {
                return;
            }

			if (!(data is JObject jObject))
			{
				_logger.Error($"Unexpected logout event data: {data}");

				return;
			}

			UserLoggedOutData userData;

			try
			{
				userData = jObject.ToObject<UserLoggedOutData>();
			}
			catch (JsonSerializationException e)
			{
				_logger.Error(e, $"Unexpected logout event data format: {data}");

				return;
			}

            // Only a logout for the current user's Uuid counts; logouts for any other id are
            // ignored without logging.
            if (userData.Uuid == User.Uuid)
            {
                _logger.Debug($"User has logged out: {User.Uuid}");

                var userArgs = new UserEventArgs(userData.Uuid);
                // LoggedOut fires before User is reset, so handlers can still read the departing
                // user's details.
                LoggedOut?.Invoke(this, userArgs);

                User = new User();
            }
		}
	}
}
