#nullable enable

using System;
using System.IO;
using System.Linq;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using QuaraTix.Database.Entities;
using QuaraTix.Logging;
using QuaraTix.IoC.Extensions;

namespace QuaraTix.Database
{
    // This is the sole instance of IDbContextFactory that should
    // ever be used in any given project. It's part of a kit
    // that includes the DbContextScope/DbContextCollection library.
    // This manages DbContext creation (through the IDbContextFactory interface, implemented by this class)
    // and provides fine grained control over database committing, rolling back and nested scopes
    // (e.g. the ability to have independent nested transactions)
    //
    // DbContexts are registered with, DbContextCollection and DbContextScope via this DbContextFactory
    public class DbContextFactory : IDbContextFactory
    {
        private readonly string _connexionString;
        private readonly IServiceProvider _services;
        private readonly QuaraTix.Logging.ILogger _logger;

        /// <param name="databaseFile">Filename of SQLite database (without path).</param>
        /// <param name="services">Service provider to create service dependencies.</param>
        /// <param name="logger">Service that is capable of logging messages.</param>
        public DbContextFactory(string databaseFile, IServiceProvider services, QuaraTix.Logging.ILogger logger)
        {
            if (string.IsNullOrEmpty(databaseFile)) {
                throw new ArgumentException($"'{nameof(databaseFile)}' cannot be null or empty.", nameof(databaseFile));
            }

            _services = services ?? throw new ArgumentNullException(nameof(services));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // ReadWrite mode never creates the file, so opening fails when databaseFile does not
            // already exist. The shared cache lets connections in this process share one page
            // cache.
            _connexionString = new SqliteConnectionStringBuilder {
                DataSource = databaseFile,
                Mode = SqliteOpenMode.ReadWrite,
                Cache = SqliteCacheMode.Shared
            }.ConnectionString;

            // The schema's migrations are not shipped: a missing database file is created here
            // with the context's tables, the seeded key_value rows and the default presets.
            if (!File.Exists(databaseFile)) {
                CreateDatabase(databaseFile);
            }
        }

        private void CreateDatabase(string databaseFile)
        {
            var connectionString = new SqliteConnectionStringBuilder {
                DataSource = databaseFile,
                Mode = SqliteOpenMode.ReadWriteCreate
            }.ConnectionString;
            var dbOptions = new DbContextOptionsBuilder<QuaraTixDbContext>().UseSqlite(connectionString).Options;

            using (var dbContext = new QuaraTixDbContext(dbOptions, _logger)) {
                dbContext.Database.EnsureCreated();
                dbContext.KeysValues.AddRange(KeyValueSeed.Rows.Select(row => new Models.Entities.KeyValuePair { Key = row.Key, Value = row.Value }));
                dbContext.Configs.AddRange(ConfigSeed.Rows);
                dbContext.SaveChanges();
            }
        }

        TDbContext IDbContextFactory.CreateDbContext<TDbContext>()
        {
            {
                var connection = new SqliteConnection(_connexionString);
                var dbOptions = new DbContextOptionsBuilder<QuaraTixDbContext>()
                    .UseSqlite(connection)
                    .LogTo(message => _logger.Warning(message), Microsoft.Extensions.Logging.LogLevel.Warning)
                    .EnableThreadSafetyChecks()
                    .ConfigureWarnings(warnings => warnings.Default(WarningBehavior.Log));

                // Only a QuaraTixDbContext is ever built. A requested TDbContext it cannot be
                // cast to throws InvalidOperationException.
                if (!(_services.CreateInstance<QuaraTixDbContext>(dbOptions.Options) is TDbContext instance)) {
                    throw new InvalidOperationException("Could not create DB context");
                }
                return instance;
			}
		}
	}
}
