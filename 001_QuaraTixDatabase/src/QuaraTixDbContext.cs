/*
 * Entity Framework Core context exposing five table sets and the IQuaraTixDbContext helpers.
 * Mapping comes from conventions and attributes, with Guid values stored as text. SaveChanges
 * stamps CreatedAt and UpdatedAt on IBaseEntity rows before writing, then logs any update failure
 * and rethrows it.
 */
#nullable enable

using EntityFramework.DbContextScope.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using QuaraTix.Database.Entities;
using QuaraTix.Models.Entities;
using QuaraTix.Logging;
using QuaraTix.Models.Entities.BaseEntity;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QuaraTix.Database
{
    // External projects obtain instances of this DbContext within
    // a DbContextScope, through the DbContextFactory.

    [SuppressMessage("Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed class QuaraTixDbContext : DbContext, IQuaraTixDbContext
    {
        private readonly ILogger _logger;

        public DbSet<GooseDatabaseVersion> GooseDatabaseVersions { get; set; }
        public DbSet<Config> Configs { get; set; }
        public DbSet<KeyValuePair> KeysValues { get; set; }
        public DbSet<SelectedConfig> SelectedConfigs { get; set; }
        public DbSet<Application> Applications { get; set; }

        public QuaraTixDbContext(DbContextOptions dbOptions, ILogger logger) : base(dbOptions)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            ArgumentNullException.ThrowIfNull(configurationBuilder, nameof(configurationBuilder));
            // Every Guid property in the model is converted to and from its string form, so those
            // columns hold text.
            configurationBuilder.Properties<Guid>().HaveConversion<string>();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            ArgumentNullException.ThrowIfNull(modelBuilder, nameof(modelBuilder));
        }

        public override int SaveChanges()
        {
            // Only IBaseEntity entries that are Added or Modified are stamped; each
            // DateTime.UtcNow call is separate, so an added row's two timestamps can differ
            // slightly.
            foreach (var entry in ChangeTracker.Entries().Where(e => e.Entity is IBaseEntity &&
                (e.State == Microsoft.EntityFrameworkCore.EntityState.Added || e.State == Microsoft.EntityFrameworkCore.EntityState.Modified))) {
                (entry.Entity as IBaseEntity)!.UpdatedAt = DateTime.UtcNow;
                if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Added) {
                    (entry.Entity as IBaseEntity)!.CreatedAt = DateTime.UtcNow;                  
                } else {
                    // Keeps the stored CreatedAt on updates, even if the in-memory value was
                    // changed.
                    entry.Property(nameof(IBaseEntity.CreatedAt)).IsModified = false;
                }
            }

            // Concurrency errors are caught first because DbUpdateConcurrencyException derives
            // from DbUpdateException; both are logged and rethrown so the caller still sees the
            // failure.
            try {
                return base.SaveChanges();
            } catch (DbUpdateConcurrencyException e) {
                _logger.Error(e, "DB concurrency error");
                throw;
            } catch (DbUpdateException e) {
                _logger.Error(e, "DB update error");
                throw;
            }
        }

        public void SetEntityState(object entity, Microsoft.EntityFrameworkCore.EntityState state)
        {
            // Setting the state on Entry of an untracked entity starts tracking it in that state.
            Entry(entity).State = state;
        }

        public void SetValues(object entity, object obj)
        {
            // Copies property values from obj onto the entity's tracked current values, matching
            // by property name.
            Entry(entity).CurrentValues.SetValues(obj);
        }

        public object? GetEntity(object entity)
        {
            return Entry(entity).Entity;
        }

        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
