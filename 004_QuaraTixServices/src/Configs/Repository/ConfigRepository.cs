/*
 * Stores and reads audio configs through Entity Framework, inside DbContextScope scopes that each
 * open a serializable transaction. Reads open a read-only scope, query configs with their
 * selection loaded, and map the entities to model DTOs. Writes open a read-write scope and map the
 * incoming DTOs to entities before saving. A config counts as selected when its IsSelected
 * navigation is set. SelectConfig moves that selection between the configs of one virtual audio
 * device in two saves, so the old selection is removed before the new one is added.
 */
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.EntityFrameworkCore;
using QuaraTix.Database;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types.V4;
using QuaraTix.Models.Configs.Types.V5;
using QuaraTix.Models.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuaraTix.Services.Configs.Repository
{
    public class ConfigRepository : IConfigRepository
    {
        private readonly IDbContextScopeFactory _dbContextScopeFactory;

        public ConfigRepository(IDbContextScopeFactory dbContextFactory)
        {
            _dbContextScopeFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
        }

        public IDbContextScope BeginScope()
        {
            return _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        }

        public IDbContextReadOnlyScope BeginReadOnlyScope()
        {
            return _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        }

        public IEnumerable<Models.Configs.Config> GetConfigs()
        {
            using IDbContextReadOnlyScope scopeFactory = BeginReadOnlyScope();
            // ToList materializes the deferred query while the scope is still open, because
            // enumerating it after the scope is disposed would run against a disposed context.
            return Map(GetDbConfigs(scopeFactory.DbContexts.Get<IQuaraTixDbContext>())).ToList();
        }

        public IEnumerable<Models.Configs.Config> GetConfigs(VirtualAudioDevice vad)
        {
            using IDbContextReadOnlyScope scopeFactory = BeginReadOnlyScope();
            return Map(GetDbConfigs(scopeFactory.DbContexts.Get<IQuaraTixDbContext>()).Where(c => c.VirtualAudioDevice == vad)).ToList();
        }

        public IEnumerable<Models.Configs.Config> GetSelectedConfigs()
        {
            using IDbContextReadOnlyScope scopeFactory = BeginReadOnlyScope();
            // This returns the selected config of every device, at most one each if the selection
            // constraint holds.
            return Map(GetDbConfigs(scopeFactory.DbContexts.Get<IQuaraTixDbContext>()).Where(c => c.IsSelected is not null)).ToList();
        }

        public Models.Configs.Config GetSelectedConfig(VirtualAudioDevice vad)
        {
            using IDbContextReadOnlyScope scopeFactory = BeginReadOnlyScope();
            // First throws InvalidOperationException when the device has no selected config.
            return Map(GetDbConfigs(scopeFactory.DbContexts.Get<IQuaraTixDbContext>()).First(c => c.VirtualAudioDevice == vad && c.IsSelected is not null));
        }

        public Models.Configs.Config CreateConfig(Models.Configs.Config newConfig)
        {
            if (newConfig == null)
            {
                throw new ArgumentNullException(nameof(newConfig));
            }

            using IDbContextScope scopeFactory = BeginScope();
            IQuaraTixDbContext dbContext = scopeFactory.DbContexts.Get<IQuaraTixDbContext>();
            QuaraTix.Models.Entities.Config dbConfig = Map(newConfig);
            // A fresh id is always assigned, so any Id already set on the incoming config is
            // ignored.
            dbConfig.Id = Guid.NewGuid();
            dbContext.Configs.Add(dbConfig);
            scopeFactory.SaveChanges();
            // The returned DTO is mapped from the saved entity, so it carries the newly generated
            // id.
            return Map(dbConfig);
        }

        public void DeleteConfig(Guid configId)
        {
            using IDbContextScope scopeFactory = BeginScope();
            IQuaraTixDbContext dbContext = scopeFactory.DbContexts.Get<IQuaraTixDbContext>();
            // First throws when no config has this id, so a missing id fails instead of deleting
            // nothing silently.
            dbContext.Configs.Remove(GetDbConfigs(dbContext).First(c => c.Id == configId));
            scopeFactory.SaveChanges();
        }

        public Models.Configs.Config GetConfig(Guid configId)
        {
            using IDbContextReadOnlyScope scopeFactory = BeginReadOnlyScope();
            return Map(GetDbConfigs(scopeFactory.DbContexts.Get<IQuaraTixDbContext>()).First(c => c.Id == configId));
        }

        public Models.Configs.Config SetConfig(Models.Configs.Config updatedConfig)
        {
            if (updatedConfig == null)
            {
                throw new ArgumentNullException(nameof(updatedConfig));
            }

            using IDbContextScope scopeFactory = BeginScope();
            IQuaraTixDbContext dbContext = scopeFactory.DbContexts.Get<IQuaraTixDbContext>();
            QuaraTix.Models.Entities.Config newDbConfig = Map(updatedConfig);
            // The row to update is found by the id of the incoming config, and an unknown id
            // throws. The returned DTO is mapped from the incoming values, not re-read from the
            // database.
            QuaraTix.Models.Entities.Config oldDbConfig = GetDbConfigs(dbContext).First(c => c.Id == updatedConfig.Id);
            dbContext.SetValues(oldDbConfig, newDbConfig);
            scopeFactory.SaveChanges();
            return Map(newDbConfig);
        }

        public Models.Configs.Config SelectConfig(Guid configId)
        {
            QuaraTix.Models.Entities.Config newSelectedConfig;
            using (IDbContextScope scopeFactory = BeginScope())
            {
                IQuaraTixDbContext dbContext = scopeFactory.DbContexts.Get<IQuaraTixDbContext>();
                // An unknown configId throws here, before any selection has changed.
                newSelectedConfig = GetDbConfigs(dbContext).First(config => config.Id == configId);
                // Unselect any config that is currently set as the driver's selected config, as we need to
                // first delete the old selected config before we can add the new one due to constraints
                QuaraTix.Models.Entities.Config oldSelectedConfig = GetDbConfigs(dbContext)
                    .First(config => config.VirtualAudioDevice == newSelectedConfig.VirtualAudioDevice && config.IsSelected is not null);
                // If no config of that device is currently selected, the First call above throws,
                // so this method requires an existing selection. If configId is already the
                // selected config, the same entity is cleared here and then selected again below.
                oldSelectedConfig.IsSelected = null;

                // This context save runs inside the scope's transaction, so the removal reaches
                // the database before the new selection row is inserted.
                dbContext.SaveChanges();

                newSelectedConfig.IsSelected = new SelectedConfig
                {
                    VirtualAudioDevice = newSelectedConfig.VirtualAudioDevice,
                    Config = newSelectedConfig
                };

                dbContext.SaveChanges();
                // The scope save comes after both context saves and completes the unit of work
                // opened by BeginScope.
                scopeFactory.SaveChanges();

                // The result is re-read by device rather than mapped from the entity in memory, so
                // it reflects the stored selection.
                return GetSelectedConfig(newSelectedConfig.VirtualAudioDevice);
            }
        }

        /// <summary>
        /// A null entity maps to null. The collection overload below does not check its items for
        /// null.
        /// </summary>
        private static Models.Configs.Config Map(Models.Entities.Config dbConfig)
        {
            if (dbConfig is null)
            {
                return null;
            }

            return dbConfig.ToDto();
        }

        private static IEnumerable<Models.Configs.Config> Map(IEnumerable<Models.Entities.Config> dbConfigs)
        {
            return dbConfigs.Select(config => config.ToDto());
        }

        private static QuaraTix.Models.Entities.Config Map(Models.Configs.Config config)
        {
            if (config is null)
            {
                return null;
            }

            return config.ToEntity();
        }

        private static IEnumerable<QuaraTix.Models.Entities.Config> GetDbConfigs(IQuaraTixDbContext dbContext)
            => dbContext.Configs.Include(config => config.IsSelected);
    }
}
