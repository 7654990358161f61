/*
 * Builds a database at a path where nothing exists yet, adds one sub app in a serializable
 * transaction, then reopens it through a new factory and reads every sub app back.
 */
using System.Data;
using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;
using Microsoft.Extensions.DependencyInjection;
using ILogger = SteelSeries.GG.Logging.ILogger;

namespace GG.Tests;

public class DatabaseTests
{
    [Fact]
    public void A_missing_database_is_created_with_the_sub_apps_and_kept_once_it_exists()
    {
        // A new GUID folder per run keeps runs from sharing a database file.
        var databaseFile = Path.Combine(Path.GetTempPath(), "gg-tests-" + Guid.NewGuid(), "db", "ggez.db");
        // Serilog's Logger.None discards every event, so the test writes no log output.
        var logger = new SteelSeries.GG.Logging.Logger(Serilog.Core.Logger.None);
        var services = new ServiceCollection().AddSingleton<ILogger>(logger).BuildServiceProvider();

        var scopes = new DbContextScopeFactory(new DbContextFactory(databaseFile, services, logger));
        using (var scope = scopes.CreateWithTransaction(IsolationLevel.Serializable))
        {
            scope.DbContexts.Get<IGGDbContext>().SubApps.Add(new SubApp { Id = 0, Name = "hub", ExecutableName = "hub" });
            scope.SaveChanges();
        }

        // A second factory on the same file acts like a later start of the program against an
        // existing database.
        scopes = new DbContextScopeFactory(new DbContextFactory(databaseFile, services, logger));
        using var readScope = scopes.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        // ToDictionary throws on a repeated name, so if the reopen seeded the sub apps a second
        // time, the test would fail here.
        var subApps = readScope.DbContexts.Get<IGGDbContext>().SubApps.ToDictionary(s => s.Name);

        // Only hub was added by the test, so engine, oldGG and performanceCoach must have come
        // from creating the database.
        Assert.Equal(["engine", "hub", "oldGG", "performanceCoach"], subApps.Keys.Order());
        Assert.True(subApps["oldGG"].IsEnabled);
        Assert.Equal("OldGG", subApps["oldGG"].ExecutableName);
        // CreatedAt is not set in the test, so a non-default value shows it is filled in on save.
        Assert.NotEqual(default, subApps["hub"].CreatedAt);
    }
}
