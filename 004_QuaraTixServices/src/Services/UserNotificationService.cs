/*
 * Tracks which user is signed in to the GG service and raises LoggedIn and LoggedOut events for
 * subscribers. At construction it fetches the current user over HTTP, blocking on the result, then
 * registers two handlers with the web socket service, and Dispose unregisters them. A login push
 * triggers a fresh HTTP lookup and fires LoggedIn only when the returned uuid is valid and differs
 * from the stored one. A logout push fires LoggedOut only when its uuid matches the stored user,
 * then resets the stored user to the invalid value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Models.Events.User;
using QuaraTix.Models.Socket;
using QuaraTix.Models.User;
using QuaraTix.Services.Interfaces;
using QuaraTix.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuaraTix.Services.Services
{
    public class UserNotificationService : IUserNotificationService, IDisposable
    {
        private const string EVENT_USER_LOGGED_IN_REGISTRATION_ID = "QuaraTix.UserService.LoggedIn";
        private const string EVENT_USER_LOGGED_OUT_REGISTRATION_ID = "QuaraTix.UserService.LoggedOut";

        private static readonly Uri GG_USER_URI = new Uri(Constants.GGEndpoints.GG_USER_URI, UriKind.Relative);

        /// <summary>
        /// The same list instance is passed both to RegisterEvents and UnregisterEvents.
        /// </summary>
        private readonly List<GGWebSocketEvent> _ggEvents = new List<GGWebSocketEvent>();
        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly HttpClient _httpClient;
        private readonly ILogger _logger;

        private EventHandler<UserEventArgs> _loggedInEventHandlers;
        /// <summary>
        /// Holds the current user or UserEventArgs.INVALID_VALUE; set in the constructor, replaced
        /// on a new login, reset after a matching logout.
        /// </summary>
        private UserEventArgs _user;

        private bool _disposedValue = false;

        public UserNotificationService(
            IGGWebSocketService ggWebSocketService,
            IHttpClientFactory httpClientFactory,
            ILogger logger
        )
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), "Can't be null");
            if (httpClientFactory == null)
                throw new ArgumentNullException(nameof(httpClientFactory), "Can't be null");
            _logger = logger ?? throw new ArgumentNullException(nameof(logger), "Can't be null");
            _httpClient = httpClientFactory.Resolve(Constants.HttpClients.GG_CLIENT) ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.GG_CLIENT}\" is unavailable");

            // Blocks on .Result so the user is known before the socket handlers are registered; if
            // the lookup fails, the stored value is INVALID_VALUE rather than an exception.
            _user = GetGgUserInfoAsync().Result;

            _ggEvents.Add(new GGWebSocketEvent(Constants.GGEvents.EVENT_USER_LOGGED_IN_NAME, EVENT_USER_LOGGED_IN_REGISTRATION_ID, OnGgWebSocketLoggedInEventHandler));
            _ggEvents.Add(new GGWebSocketEvent(Constants.GGEvents.EVENT_USER_LOGGED_OUT_NAME, EVENT_USER_LOGGED_OUT_REGISTRATION_ID, OnGgWebSocketLoggedOutEventHandler));
            _ggWebSocketService.RegisterEvents(_ggEvents);
        }

        /// <summary>
        /// A new subscriber is invoked immediately with the stored user when it is valid, so
        /// handlers added after a login still receive it.
        /// </summary>
        public event EventHandler<UserEventArgs> LoggedIn
        {
            add
            {
                _loggedInEventHandlers += value;
                if (_user.IsValid())
                    value?.Invoke(this, _user);
            }
            remove
            {
                _loggedInEventHandlers -= value;
            }
        }
        public event EventHandler<UserEventArgs> LoggedOut;

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposedValue flag makes repeated calls unregister only once; with disposing false,
        /// the socket events are not unregistered.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                    _ggWebSocketService.UnregisterEvents(_ggEvents);
                _disposedValue = true;
            }
        }

        #endregion

        /// <summary>
        /// Returns a UserEventArgs with the uuid only when the request succeeds, the body
        /// deserializes, the user is marked LoggedIn and has a uuid; every other path logs and
        /// returns INVALID_VALUE. HTTP, JSON serialization and cancellation exceptions are caught
        /// here.
        /// </summary>
        private async Task<UserEventArgs> GetGgUserInfoAsync()
        {
            var returnValue = UserEventArgs.INVALID_VALUE;

            try
            {
                var response = await _httpClient.GetAsync(GG_USER_URI).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Can't get user information: {response.ReasonPhrase}");
                    return returnValue;
                }

                if (response.Content == null)
                {
                    _logger.Error("No user content");
                    return returnValue;
                }

                UserDataRoot data = JsonConvert.DeserializeObject<UserDataRoot>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (data?.User != null && data.User.LoggedIn)
                {
                    if (data.User.Uuid.HasValue)
                        return new UserEventArgs(data.User.Uuid.Value);
                }

                // Reached when the user is absent, not logged in or has no uuid; the body is read
                // again so the raw text can be logged.
                var info = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                _logger.Error($"Can't parse user information: {info}");
            }
            catch (HttpRequestException ex)
            {
                _logger.Error(ex, "Can't get user information");
            }
            catch (JsonSerializationException ex)
            {
                _logger.Error(ex, "Can't convert user data to model");
            }
            catch (TaskCanceledException ex)
            {
                _logger.Error(ex, "Can't get user information");
            }

            return returnValue;
        }

#pragma warning disable IDE1006 // Naming Styles
        private void OnGgWebSocketLoggedInEventHandler(object data)
        {
            var ggUserData = GetGgUserInfoAsync().Result;
            // A repeated login push for the stored uuid fires nothing and is logged at debug
            // level, as is an invalid lookup result.
            if (ggUserData.IsValid() && ggUserData.Uuid != _user.Uuid)
            {
                _user = ggUserData;
                _logger.Information($"User has logged in: {_user.Uuid}");
                _loggedInEventHandlers?.Invoke(this, _user);
            }
            else
                _logger.Debug("A user has logged in with no available information");
        }

        private void OnGgWebSocketLoggedOutEventHandler(object data)
        {
            if (_user.IsValid())
            {
                // Only a JObject payload is handled; any other payload is logged and ignored.
                if (!(data is JObject jobject))
                    _logger.Error($"Unexpected event data: {data}");
                else
                {
                    UserLoggedOutData loggedOutData;
                    try
                    {
                        loggedOutData = jobject.ToObject<UserLoggedOutData>();
                    }
                    catch (JsonSerializationException ex)
                    {
                        _logger.Error(ex, $"Unexpected event data format: {data}");
                        return;
                    }

                    // A logout for a different uuid is ignored; LoggedOut is raised before _user
                    // is reset, so handlers receive the departing user.
                    if (loggedOutData.Uuid == _user.Uuid)
                    {
                        _logger.Information($"User has logged out: {_user.Uuid}");
                        LoggedOut?.Invoke(this, _user);
                        _user = UserEventArgs.INVALID_VALUE;
                    }
                }
            }
        }
#pragma warning restore IDE1006 // Naming Styles
    }
}
