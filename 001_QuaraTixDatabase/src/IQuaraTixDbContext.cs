/*
 * Defines the contract callers get for the application's context: four table sets plus helpers
 * that set an entity's tracked state, copy values onto it, and return the tracked entity object.
 */
#nullable enable

using EntityFramework.DbContextScope.Interfaces;
using Microsoft.EntityFrameworkCore;
using QuaraTix.Database.Entities;
using QuaraTix.Models.Entities;
using System;

namespace QuaraTix.Database
{
    public interface IQuaraTixDbContext : IDbContext, IDisposable
    {
        DbSet<GooseDatabaseVersion> GooseDatabaseVersions { get; set; }
        DbSet<Config> Configs { get; set; }
        DbSet<KeyValuePair> KeysValues { get; set; }
        DbSet<Application> Applications { get; set; }

        void SetEntityState(object entity, Microsoft.EntityFrameworkCore.EntityState state);
        void SetValues(object entity, object obj);
        object? GetEntity(object entity);
    }
}
