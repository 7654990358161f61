/*
 * Reads and writes key/value settings rows through DbContextScope, each call in its own
 * serializable transaction. Reads use read-only scopes. A write inserts or updates by key and
 * saves before returning.
 */
using GG.Database;
using GG.Database.Entities;
using Microsoft.EntityFrameworkCore;
using EntityFramework.DbContextScope.Interfaces;
using System.Data;

namespace GG.Services.ApplicationSettings;

public class ApplicationSettingsRepository : IApplicationSettingsRepository
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;

    public ApplicationSettingsRepository(IDbContextScopeFactory dbContextFactory)
    {
        _dbContextScopeFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
    }

    public IEnumerable<ApplicationSetting> GetApplicationSettings()
    {
        using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        var context = scope.DbContexts.Get<IGGDbContext>();
        // The rows are copied into an array before the scope is disposed, so callers can enumerate
        // them after the context is gone.
        return [.. context.ApplicationSettings];
    }

    public ApplicationSetting? GetApplicationSetting(string key)
    {
        using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        var context = scope.DbContexts.Get<IGGDbContext>();
        // Find looks up by the entity's primary key and returns null when no row matches.
        return context.ApplicationSettings.Find(key);
    }

    public void UpdateApplicationSetting(ApplicationSetting applicationSetting)
    {
        using var scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        var context = scope.DbContexts.Get<IGGDbContext>();
        // The existence check and the Add or Update run in one serializable transaction. This
        // decides between inserting a new key and overwriting an existing one.
        if (!context.ApplicationSettings.Any(a => a.Key == applicationSetting.Key))
        {
            context.ApplicationSettings.Add(applicationSetting);
        }
        else
        {
            context.ApplicationSettings.Update(applicationSetting);
        }
        // Nothing is persisted until this call. If anything above throws, disposing the scope
        // discards the pending change.
        scope.SaveChanges();
    }
}
