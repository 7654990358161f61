/*
 * Reads and writes sub-app rows through DbContextScope, opening a new serializable-transaction
 * scope for each call and disposing it when the method returns. Creation maps a configuration
 * model to an entity with Mapster before saving it, and updates save an entity the caller
 * supplies.
 */
using System;
using System.Collections.Generic;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;
using GG.Models.SubApps;
using MapsterMapper;
using System.Data;
using SubApp = GG.Database.Entities.SubApp;

namespace GG.Services.SubApps;

#region Concrete Implementation

public class SubAppsRepository : ISubAppsRepository
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;
    private readonly IMapper _mapper;

    public SubAppsRepository(IDbContextScopeFactory dbContextFactory, IMapper mapper)
    {
        _dbContextScopeFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public IEnumerable<SubApp> GetSubApps()
    {
        using var dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        var dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();

        var list = new List<SubApp>();
        // AddRange enumerates the set here, while the scope is still open; returning the DbSet
        // itself would run the query only after the scope had been disposed.
        list.AddRange(dbContext.SubApps);

        return list;
    }

    public SubApp CreateSubApp(SubAppConfiguration subAppConfiguration)
    {
        using var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        var dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();

        var subApp = _mapper.Map<SubApp>(subAppConfiguration);
        dbContext.SubApps.Add(subApp);

        // SaveChanges on the scope writes the insert and commits. The returned entity is the same
        // instance that was added, so any values EF fills in on save appear on it.
        dbContextScope.SaveChanges();

        return subApp;
    }

    public void UpdateSubApp(SubApp subApp)
    {
        using var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        var dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();

        // Update marks the entity and the graph reachable from it as modified, so every mapped
        // column is written, not only the ones that changed.
        dbContext.SubApps.Update(subApp);

        dbContextScope.SaveChanges();
    }
}

#endregion
