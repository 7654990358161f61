/*
 * Describes the database context: one DbSet per stored entity type, untyped helpers for entity
 * state and values, and disposal.
 */
using GG.Database.Entities;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace GG.Database;

public interface IGGDbContext : IDbContext, IDisposable
{
    public DbSet<SubApp> SubApps { get; set; }

    public DbSet<ApplicationSetting> ApplicationSettings { get; set; }

    public DbSet<AppUpdateMetadata> AppUpdateMetadata { get; set; }

    public DbSet<AppKeyStore> AppKeyStore { get; set; }

    public DbSet<DeviceModuleLock> DeviceModuleLocks { get; set; }
    
    /// <summary>
    /// These helpers take object parameters, so nothing at compile time checks that an argument is
    /// a mapped entity.
    /// </summary>
    public void SetEntityState(object entity, EntityState state);
    public void SetValues(object entity, object obj);
    public object GetEntity(object entity);
}
