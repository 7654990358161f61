/*
 * Entity Framework Core context over GG's SQLite tables for sub-apps, settings, update metadata,
 * the app key store and module locks. Guid properties are stored as text. The model seeds three
 * sub-apps, which EnsureCreated in DbContextFactory inserts. SaveChanges stamps timestamps on
 * entities that implement IBaseEntity, then logs and rethrows failed updates. The helper methods
 * give callers access to each tracked entity's state and values.
 */
using GG.Database.Entities;
using Microsoft.EntityFrameworkCore;

using SteelSeries.GG.Logging;
using System;
using System.Linq;

namespace GG.Database;

public sealed class GGDbContext : DbContext, IGGDbContext
{
	public DbSet<SubApp> SubApps { get; set; }

	public DbSet<ApplicationSetting> ApplicationSettings { get; set; }

	public DbSet<AppUpdateMetadata> AppUpdateMetadata { get; set; }

	public DbSet<AppKeyStore> AppKeyStore { get; set; }

	public DbSet<DeviceModuleLock> DeviceModuleLocks { get; set; }

	private readonly ILogger _logger;

	public GGDbContext(DbContextOptions dbOptions, ILogger logger)
		: base(dbOptions)
	{
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
	{
		ArgumentNullException.ThrowIfNull(configurationBuilder);
		configurationBuilder.Properties<Guid>().HaveConversion<string>();
	}

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		ArgumentNullException.ThrowIfNull(modelBuilder);

		// The sub-apps that GG knows from the start; they go in when the database is created.
		// oldGG must exist, as the start runs it. Its executable is the old GG stand-in program.
		var seeded = DateTimeOffset.UnixEpoch;
		// HasData needs explicit key values and constant data, so the ids are fixed and the times
		// use the fixed epoch instead of the current time.
		modelBuilder.Entity<SubApp>().HasData(
			new SubApp { Id = 1, Name = "oldGG", ExecutableName = "OldGG", IsEnabled = true, IsWindowsSupported = true, AutoStart = true, CreatedAt = seeded, UpdatedAt = seeded },
			new SubApp { Id = 2, Name = "engine", ExecutableName = "engine", IsWindowsSupported = true, CreatedAt = seeded, UpdatedAt = seeded },
			new SubApp { Id = 3, Name = "performanceCoach", ExecutableName = "performanceCoach", IsWindowsSupported = true, CreatedAt = seeded, UpdatedAt = seeded });
	}

	public override int SaveChanges()
	{
		// Each UtcNow is read on its own, so an added row's CreatedAt can be a few ticks later
		// than its UpdatedAt.
		foreach (var entry in ChangeTracker.Entries().Where(e => e.Entity is Entities.BaseEntity.IBaseEntity && (e.State == EntityState.Added || e.State == EntityState.Modified)))
		{
			((Entities.BaseEntity.IBaseEntity)entry.Entity).UpdatedAt = DateTimeOffset.UtcNow;

			switch (entry.State)
			{
				case EntityState.Added:
					((Entities.BaseEntity.IBaseEntity)entry.Entity).CreatedAt = DateTimeOffset.UtcNow;
					break;
				// Only Modified entries reach this case, because the filter above passes Added or
				// Modified entries alone.
				default:
					//Ensure create time stamp isn't changed.
					entry.Property("CreatedAt").IsModified = false;
					break;
			}
		}

		try
		{
			return base.SaveChanges();
		}
		catch (DbUpdateConcurrencyException ex)
		{
			// DbUpdateConcurrencyException derives from DbUpdateException, so this clause has to
			// come first or concurrency failures would be logged as plain update errors. Both
			// clauses rethrow and keep the original stack.
			_logger.Error(ex, "DB concurrency error");
			throw;
		}
		catch (DbUpdateException ex)
		{
			_logger.Error(ex, "DB update error");
			throw;
		}
	}

	public void SetEntityState(object entity, EntityState state)
	{
		// Setting a state on an untracked entity attaches it, so passing Modified makes the next
		// SaveChanges update every column of that entity.
		Entry(entity).State = state;
	}

	public void SetValues(object entity, object obj)
	{
		// Copies the values of properties with matching names from obj onto the tracked entity,
		// and only values that differ mark their property as modified.
		Entry(entity).CurrentValues.SetValues(obj);
	}

	public object GetEntity(object entity)
	{
		return Entry(entity).Entity;
	}

	public new void Dispose()
	{
		base.Dispose();
	}
}
