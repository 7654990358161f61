using QuaraTix.Logging;
using QuaraTix.Models.Middleware;
using Microsoft.AspNetCore.Http;

namespace QuaraTix.Api.Middleware;

/// <summary>
/// Middleware that observes and logs high call rates to API endpoints.
/// </summary>
public class RateObservationMiddleware
{
    /// <summary>
    /// Warning fires on the fourth call in a window, since the check is Count greater than this
    /// value.
    /// </summary>
    private const int RequestNumberLimit = 3;

    private readonly RequestDelegate _next;
    private readonly ILogger _logger;
    /// <summary>
    /// One entry per method and path, never removed, so the map grows with each distinct route
    /// seen; every access goes through _lock.
    /// </summary>
    private readonly Dictionary<string, RequestRate> _requests = [];
    private readonly object _lock = new();
    private readonly TimeSpan _timeLimit = TimeSpan.FromMilliseconds(500);
    private readonly TimeProvider _timeProvider;

    public RateObservationMiddleware(RequestDelegate next, ILogger logger, TimeProvider timeProvider)
    {
        _next = next;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public async Task Invoke(HttpContext context)
    {
        if (context is null)
        {
            _logger.Information("RateObservationMiddleware.Invoke called with null HttpContext.");
            return;
        }

        string pathKey = GetPathKey(context);
        DateTimeOffset requestTimestamp = _timeProvider.GetUtcNow();

        lock (_lock)
        {
            // Inc infos about API calls
            if (_requests.TryGetValue(pathKey, out RequestRate? existingRate))
            {
                // The window starts at the first call, not the last: calls keep counting until 500
                // ms past that timestamp, then the entry restarts. Example: calls at 0, 100, 200,
                // 300 ms log at 300; a call at 600 resets to 1.
                if (requestTimestamp.UtcDateTime - existingRate.Timestamp > _timeLimit)
                {
                    // Si le dernier call remonte à plus de _timeLimit, on réinitialise le compteur et le timestamp
                    existingRate.Count = 1;
                    existingRate.Timestamp = requestTimestamp.UtcDateTime;
                    // Clearing the flag lets the next burst on this path log again.
                    existingRate.HasLogged = false;
                }
                else
                {
                    // Sinon on incrémente le compteur
                    existingRate.Count++;
                }
            }
            else
            {
                // Si aucune requête précédente n’existe, on en crée une avec le compteur à 1
                existingRate = new RequestRate
                {
                    Count = 1,
                    Timestamp = requestTimestamp.UtcDateTime,
                    HasLogged = false
                };
                _requests.Add(pathKey, existingRate);
            }

            // Si le nombre d'observations pour ce chemin dépasse RequestNumberLimit, on l'indique une fois dans les logs.
            if (existingRate.Count > RequestNumberLimit && !existingRate.HasLogged)
            {
                _logger.Warning($"High call rate detected | Path: {pathKey} | more than {RequestNumberLimit} calls in {_timeLimit.TotalMilliseconds}ms");
                existingRate.HasLogged = true;
            }
        }

        // Counting happens before the rest of the pipeline, so requests that later fail are still
        // counted; the lock is released before awaiting.
        await _next(context);
    }

    private static string GetPathKey(HttpContext context)
    {
        // Method is part of the key, so GET and PUT on one path are counted apart.
        return $"{context.Request.Method} - {context.Request.Path.Value ?? "unknown"}";
    }
}
