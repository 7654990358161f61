/*
 * Builds Entity Framework Core contexts that all open one SQLite file. The constructor checks its
 * arguments and builds a connection string that opens the file for read and write, creates it if
 * needed, and uses a shared cache. When the file does not exist yet, the constructor creates its
 * folder, then the schema and seed rows through a first context. Every later CreateDbContext call
 * builds a new GGDbContext on that same connection string.
 */
using EntityFramework.DbContextScope.Interfaces;
using GG.IoC.Extensions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

using SteelSeries.GG.Logging;
using System;

namespace GG.Database
{
	public class DbContextFactory : IDbContextFactory
	{
		private readonly IServiceProvider _services;
		private readonly ILogger _logger;
		private readonly string _connectionString;

		public DbContextFactory(string databaseFile, IServiceProvider services, ILogger logger)
		{
			if (string.IsNullOrEmpty(databaseFile))
			{
				throw new ArgumentException($"'{nameof(databaseFile)}' cannot be null or empty.", nameof(databaseFile));
			}

			_services = services ?? throw new ArgumentNullException(nameof(services));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			// The shared cache mode lets connections in this process share one SQLite cache for
			// the file.
			_connectionString = new SqliteConnectionStringBuilder
			{
				DataSource = databaseFile,
				Mode = SqliteOpenMode.ReadWriteCreate,
				Cache = SqliteCacheMode.Shared,
			}.ConnectionString;

			// There are no migrations: a database that does not exist yet is created here with its
			// tables and the rows that GGDbContext seeds.
			if (!File.Exists(databaseFile))
			{
				// Path.GetFullPath gives a relative name such as "gg.db" a real folder, so
				// GetDirectoryName does not return an empty string.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFile))!);
				// The cast is needed because CreateDbContext is an explicit interface
				// implementation and cannot be called on the class itself.
				using var context = ((IDbContextFactory)this).CreateDbContext<GGDbContext>();
				context.Database.EnsureCreated();
			}
		}

		TDbContext IDbContextFactory.CreateDbContext<TDbContext>()
		{
			var dbOptionsBuilder = new DbContextOptionsBuilder<GGDbContext>();
			dbOptionsBuilder.UseSqlite(_connectionString);

			// The type parameter is only checked here: a GGDbContext is always built, and a
			// request for an unrelated context type ends in the exception below.
			if (_services.CreateInstance<GGDbContext>(dbOptionsBuilder.Options) is TDbContext ctx)
			{
				return ctx;
			}

			throw new InvalidOperationException("Could not create DB context");
		}
	}
}
