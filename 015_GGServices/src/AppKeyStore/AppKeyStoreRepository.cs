/*
 * Reads and writes AppKeyStore rows, identified by app name and key, through a DbContextScope
 * factory. Each method opens its own serializable transaction scope, so every call is a
 * self-contained unit of work. Reads use read-only scopes, and writes call SaveChanges before the
 * scope is disposed.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;

namespace GG.Services.AppKeyStore
{
    /// <summary>
    /// Repository for AppKeyStore entities
    /// </summary>
    public class AppKeyStoreRepository : IAppKeyStoreRepository
    {
        private readonly IDbContextScopeFactory _dbContextScopeFactory;

        public AppKeyStoreRepository(IDbContextScopeFactory dbContextScopeFactory)
        {
            _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
        }

        public Database.Entities.AppKeyStore? GetByAppAndKey(string app, string key)
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
            // Returns null when no row matches. If several match, only the first is returned.
            return scope.DbContexts.Get<IGGDbContext>().AppKeyStore.FirstOrDefault(a => a.App == app && a.Key == key);
        }

        public IEnumerable<Database.Entities.AppKeyStore> GetAllByApp(string app)
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
            // Results are copied into a list before the scope is disposed, because the query
            // depends on the scope's context.
            var results = new List<Database.Entities.AppKeyStore>();
            results.AddRange(scope.DbContexts.Get<IGGDbContext>().AppKeyStore.Where(a => a.App == app));
            return results.AsReadOnly();
        }

        public Database.Entities.AppKeyStore Add(Database.Entities.AppKeyStore appKeyStore)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            scope.DbContexts.Get<IGGDbContext>().AppKeyStore.Add(appKeyStore);
            scope.SaveChanges();
            // Returns the same instance that was passed in.
            return appKeyStore;
        }

        public void Update(Database.Entities.AppKeyStore appKeyStore)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            // EF Core Update attaches the entity and marks it wholly modified, so every mapped
            // property is written, not only Value.
            scope.DbContexts.Get<IGGDbContext>().AppKeyStore.Update(appKeyStore);
            scope.SaveChanges();
        }

        public bool Delete(string app, string key)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();
            // Lookup and removal happen in one serializable transaction. A missing row returns
            // false without calling SaveChanges.
            var entity = dbContext.AppKeyStore.FirstOrDefault(a => a.App == app && a.Key == key);
            if (entity == null)
            {
                return false;
            }

            dbContext.AppKeyStore.Remove(entity);
            scope.SaveChanges();
            return true;
        }
    }
}
