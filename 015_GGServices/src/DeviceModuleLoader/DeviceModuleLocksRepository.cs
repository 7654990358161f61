using System.Data;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;

namespace GG.Services.DeviceModuleLoader;

/// <summary>
/// Repository for managing device module locks stored in the database.
/// </summary>
public class DeviceModuleLocksRepository : IDeviceModuleLocksRepository
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceModuleLocksRepository"/> class.
    /// </summary>
    /// <param name="dbContextFactory">The database context factory.</param>
    public DeviceModuleLocksRepository(IDbContextScopeFactory dbContextFactory)
    {
        _dbContextScopeFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
    }
    
    /// <summary>
    /// Gets all device module locks and their lock status.
    /// </summary>
    /// <returns>An enumerable of tuples containing ModuleID and Locked status.</returns>
    public IEnumerable<(string ModuleID, bool Locked)> GetDeviceModuleLocks()
    {
        // A serializable read-only transaction gives one consistent snapshot of every lock row
        // while the list is built.
        using var dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        var dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();
        
        // The rows are copied into a list before the scope is disposed, so callers never enumerate
        // a query over a closed context.
        var returnValue = new List<(string moduleID, bool locked)>();
        
        returnValue.AddRange(dbContext.DeviceModuleLocks.AsEnumerable().Select(m => (m.ModuleID, m.Locked)));
        
        return returnValue;
    }
    
    /// <summary>
    /// Sets the lock status for a specific device module.
    /// </summary>
    /// <param name="moduleID">The module ID.</param>
    /// <param name="locked">True to lock the module, false to unlock.</param>
    public void SetLocked(string moduleID, bool locked)
    {
        // Serializable isolation keeps the existence check and the insert or update together, so
        // two callers cannot both add the same ModuleID.
        using var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        var dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();

        // A new detached entity is built instead of loading the row; Update then marks it modified
        // by its key.
        var deviceModuleLock = new Database.Entities.DeviceModuleLock
        {
            ModuleID = moduleID,
            Locked = locked
        };

        // This is an upsert keyed on ModuleID: missing rows are added and existing rows are
        // overwritten with the new Locked value.
        if (!dbContext.DeviceModuleLocks.Any(a => a.ModuleID == deviceModuleLock.ModuleID))
        {
            dbContext.DeviceModuleLocks.Add(deviceModuleLock);
        }
        else
        {
            dbContext.DeviceModuleLocks.Update(deviceModuleLock);
        }

        // Nothing is written until this call; leaving the scope without it discards the change.
        dbContextScope.SaveChanges();
    }
}
