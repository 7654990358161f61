/*
 * Builds a SQLite file in a fresh temporary folder through DbContextFactory, wrapped in
 * DbContextScopeFactory. It writes a Config inside a serializable scope, then reads it back in a
 * read-only scope. The read also checks that CreatedAt got a value and that the MODE key already
 * reads Classic, though the test stored neither. Dispose clears the connection pools before it
 * removes the folder.
 */
using System.Data;
using EntityFramework.DbContextScope;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using QuaraTix.Database;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using Config = QuaraTix.Models.Entities.Config;

namespace QuaraTix.Tests;

public sealed class DatabaseTests : IDisposable
{
    private readonly DirectoryInfo _directory = Directory.CreateTempSubdirectory("quaratix-db-");

    [Fact]
    public void A_config_written_through_a_scope_is_read_back_from_a_database_created_from_nothing()
    {
        var logger = new Logger(new Serilog.LoggerConfiguration().CreateLogger());
        var services = new ServiceCollection().AddSingleton<ILogger>(logger).BuildServiceProvider();
        var scopes = new DbContextScopeFactory(new DbContextFactory(Path.Combine(_directory.FullName, "database.db"), services, logger));
        var id = Guid.NewGuid();

        using (var scope = scopes.CreateWithTransaction(IsolationLevel.Serializable))
        {
            scope.DbContexts.Get<IQuaraTixDbContext>().Configs.Add(new Config { Id = id, Name = "Night", VirtualAudioDevice = VirtualAudioDevice.Game, Data = "{}" });
            scope.SaveChanges();
        }

        using (var scope = scopes.CreateReadOnlyWithTransaction(IsolationLevel.Serializable))
        {
            var dbContext = scope.DbContexts.Get<IQuaraTixDbContext>();
            var config = dbContext.Configs.Find(id)!;
            Assert.Equal("Night", config.Name);
            Assert.NotEqual(default, config.CreatedAt);
            Assert.Equal("Classic", dbContext.KeysValues.Find("MODE")!.Value);
        }
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database file open, and the recursive delete
        // below would then fail.
        SqliteConnection.ClearAllPools();
        _directory.Delete(recursive: true);
    }
}
