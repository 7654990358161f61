/*
 * Tracks the current user from two sources: an HTTP fetch of the user record when the service is
 * built, and websocket login and logout events afterwards. The fetched or received User is held in
 * User. It is replaced when a different UUID logs in and reset when a matching UUID logs out.
 * LoggedIn replays an existing login to each new subscriber, so late subscribers are not left
 * waiting, and LoggedOut fires only for a matching logout. Dispose unregisters both websocket
 * events.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Events.User;
using QuaraTix.Models.User;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Services.HttpClients.Client;
using QuaraTix.Services.Constants;

namespace QuaraTix.Services.Users
{
    public class UserService : IUserService, IDisposable
    {
        public User User { get; private set; }

        public event EventHandler<UserEventArgs>? LoggedIn
        {
            // Only the new handler, not every subscriber, is invoked at once when User holds a
            // non-empty UUID. Both checks are needed: a null Uuid compares unequal to Guid.Empty,
            // so HasValue guards the .Value read.
            add
            {
                _loggedInEventHandlers += value;
                if (User.Uuid != Guid.Empty && User.Uuid.HasValue && value != null)
                {
                    value.Invoke(this, new UserEventArgs(User.Uuid.Value));
                }
            }
            remove => _loggedInEventHandlers -= value;
        }

        public event EventHandler<UserEventArgs>? LoggedOut;

        #region private members

        private const string GgUserUri = "/user";
        private const string EventUserLoggedIn = "EVENT_USER_LOGGED_IN";
        private const string EventUserLoggedOut = "EVENT_USER_LOGGED_OUT";

        private static readonly Uri _ggUserUri = new Uri(GgUserUri, UriKind.Relative);
        
        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly IHttpClient _httpClient;
        private readonly ILogger _logger;

        private EventHandler<UserEventArgs>? _loggedInEventHandlers;

        #endregion

        public UserService(IGGWebSocketService ggWebSocketService, IHttpClientRepository httpClientRepository, ILogger logger)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), "Can't be null");

            if (httpClientRepository == null)
            {
                throw new ArgumentNullException(nameof(httpClientRepository), "Can't be null");
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger), "Can't be null");

            // The client is looked up by name; a null result fails construction with
            // InvalidOperationException rather than failing later on first use.
            _httpClient = httpClientRepository.Resolve(Constants.HttpClients.GGClient) ??
                          throw new InvalidOperationException($"Http client \"{Constants.HttpClients.GGClient}\" is unavailable");

            // Blocks the constructor until the fetch finishes; failures handled inside the fetch
            // yield an empty User rather than an exception.
            User = GetGgUserInfoAsync().Result;

            _ggWebSocketService.RegisterEvent<UserLoggedOutData>(EventUserLoggedOut, OnGgWebSocketLoggedOutEventHandler);
            _ggWebSocketService.RegisterEvent<User>(EventUserLoggedIn, OnGgWebSocketLoggedInEventHandler);
        }

        /// <summary>
        /// Every handled failure path ends at the final return of an empty User: a non-success
        /// status, missing content, a null deserialised root or user, and HTTP, JSON or
        /// cancellation exceptions. Other exceptions propagate, and through .Result they arrive
        /// wrapped in an AggregateException.
        /// </summary>
        private async Task<User> GetGgUserInfoAsync()
        {
            try
            {
                var httpResponseMessage = await _httpClient.GetAsync(_ggUserUri).ConfigureAwait(false);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    _logger.Error($"Can't get user information: {httpResponseMessage.ReasonPhrase}");
                }
                else if (httpResponseMessage.Content == null)
                {
                    _logger.Error("No user content");
                }
                else
                {
                    var userDataRoot =
                        JsonConvert.DeserializeObject<UserDataRoot>(await httpResponseMessage.Content
                            .ReadAsStringAsync().ConfigureAwait(false));
                    if (userDataRoot?.User != null)
                    {
                        return userDataRoot.User;
                    }
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.Error(httpRequestException, "Can't get user information");
            }
            catch (JsonException jsonSerializationException)
            {
                _logger.Error(jsonSerializationException, "Can't convert user data to model");
            }
            catch (OperationCanceledException operationCanceledException)
            {
                _logger.Error(operationCanceledException, "Can't get user information");
            }

            return new User();
        }

        private void OnGgWebSocketLoggedInEventHandler(User data)
        {
            if (data == null)
            {
                return;
            }

            // A login with a null or empty UUID, or with the UUID already held, falls through to
            // the debug log below without raising LoggedIn; for example, a second login event for
            // the current UUID changes nothing.
            if ((data.Uuid != Guid.Empty) && data.Uuid != null)
            {
                if ((User == null) || (User.Uuid != data.Uuid))
                {
                    User = data;
                    _logger.Debug($"User has logged in: {User.Uuid}, {User.Name}, {User.Email}");
                    _loggedInEventHandlers?.Invoke(this, new UserEventArgs(data.Uuid.Value));
                    return;
                }
            }

            _logger.Debug("A user has logged in with no available information");
        }

        private void OnGgWebSocketLoggedOutEventHandler(UserLoggedOutData data)
        {
            if (data == null)
            {
                return;
            }

            // Only a logout whose UUID matches the current user counts; any other logout is
            // ignored without logging.
            if (User.LoggedIn)
            {
                if (data.Uuid == User.Uuid)
                {
                    _logger.Debug($"User has logged out: {User.Uuid}");
                    var args = new UserEventArgs(data.Uuid);
                    // LoggedOut is raised before User is reset, so handlers can still read the
                    // departing user from User.
                    LoggedOut?.Invoke(this, args);
                    User = new User();
                }
            }
        }

        #region dispose section

        private bool _disposedValue;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _ggWebSocketService.UnregisterEvent(EventUserLoggedOut);
                    _ggWebSocketService.UnregisterEvent(EventUserLoggedIn);
                }

                _disposedValue = true;
            }
        }

        #endregion
    }
}
