// Stand-in for the EntityFramework.DbContextScope library, which is not served: only the members
// that QuaraTix.Database and GG.Database and their repositories call, written over EF Core.
using System.Data;

namespace EntityFramework.DbContextScope.Interfaces
{
    /// <summary>A context that a scope can create and save.</summary>
    public interface IDbContext
    {
        int SaveChanges();
    }

    /// <summary>Creates the contexts that scopes hand out.</summary>
    public interface IDbContextFactory
    {
        TDbContext CreateDbContext<TDbContext>() where TDbContext : class, IDbContext;
    }

    /// <summary>The contexts of one scope, one per requested type.</summary>
    public interface IDbContextCollection
    {
        TDbContext Get<TDbContext>() where TDbContext : class, IDbContext;
    }

    public interface IDbContextReadOnlyScope : IDisposable
    {
        IDbContextCollection DbContexts { get; }
    }

    public interface IDbContextScope : IDisposable
    {
        /// <summary>Saves every context of the scope and commits its transaction. A scope that
        /// joined an outer one leaves both to the outer scope.</summary>
        int SaveChanges();

        IDbContextCollection DbContexts { get; }
    }

    public interface IDbContextScopeFactory
    {
        IDbContextScope Create(DbContextScopeOption joiningOption = DbContextScopeOption.JoinExisting);
        IDbContextScope CreateWithTransaction(IsolationLevel isolationLevel);
        IDbContextReadOnlyScope CreateReadOnlyWithTransaction(IsolationLevel isolationLevel);
    }
}

namespace EntityFramework.DbContextScope
{
    public enum DbContextScopeOption
    {
        /// <summary>Uses the scope already open on this flow of execution, if any.</summary>
        JoinExisting,
        /// <summary>Always opens a scope of its own.</summary>
        ForceCreateNew,
    }
}
