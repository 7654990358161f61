// Stand-in for the EntityFramework.DbContextScope library, which is not served: scopes over EF Core.
// A scope creates its contexts on first use through the IDbContextFactory; a scope made with a
// transaction begins it on each context when the context is first used, and SaveChanges commits it.
// Disposing a scope whose transaction was not committed rolls it back.
using System.Data;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace EntityFramework.DbContextScope
{
    public class DbContextScopeFactory : IDbContextScopeFactory
    {
        private readonly IDbContextFactory _dbContextFactory;

        public DbContextScopeFactory(IDbContextFactory dbContextFactory)
        {
            _dbContextFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
        }

        public IDbContextScope Create(DbContextScopeOption joiningOption = DbContextScopeOption.JoinExisting)
        {
            if (joiningOption == DbContextScopeOption.JoinExisting && DbContextScope.Ambient is { } ambient)
            {
                return new DbContextScope(ambient);
            }
            return new DbContextScope(_dbContextFactory, null);
        }

        public IDbContextScope CreateWithTransaction(IsolationLevel isolationLevel) =>
            new DbContextScope(_dbContextFactory, isolationLevel);

        public IDbContextReadOnlyScope CreateReadOnlyWithTransaction(IsolationLevel isolationLevel) =>
            new DbContextScope(_dbContextFactory, isolationLevel);
    }

    public sealed class DbContextScope : IDbContextScope, IDbContextReadOnlyScope
    {
        private static readonly AsyncLocal<DbContextScope?> _ambient = new();

        private readonly DbContextCollection _collection;
        private readonly DbContextScope? _parent;
        private readonly bool _joined;
        private bool _disposed;

        internal static DbContextScope? Ambient => _ambient.Value;

        internal DbContextScope(IDbContextFactory factory, IsolationLevel? isolationLevel)
        {
            _collection = new DbContextCollection(factory, isolationLevel);
            _parent = _ambient.Value;
            _ambient.Value = this;
        }

        internal DbContextScope(DbContextScope outer)
        {
            _collection = outer._collection;
            _joined = true;
            _parent = _ambient.Value;
            _ambient.Value = this;
        }

        public IDbContextCollection DbContexts => _collection;

        /// <summary>
        /// A second call saves and commits again here, unlike the library, which throws
        /// InvalidOperationException when SaveChanges is called more than once on a scope.
        /// </summary>
        public int SaveChanges()
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _joined ? 0 : _collection.Commit();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (!_joined) _collection.Dispose();
            // Disposing a scope that is not the ambient one just leaves the ambient scope
            // unchanged here, unlike the library, which throws InvalidOperationException when
            // scopes are not disposed in the reverse order of their creation.
            if (_ambient.Value == this) _ambient.Value = _parent;
        }
    }

    internal sealed class DbContextCollection : IDbContextCollection, IDisposable
    {
        private readonly IDbContextFactory _factory;
        private readonly IsolationLevel? _isolationLevel;
        private readonly Dictionary<Type, IDbContext> _contexts = new();
        private readonly Dictionary<IDbContext, IDbContextTransaction> _transactions = new();

        public DbContextCollection(IDbContextFactory factory, IsolationLevel? isolationLevel)
        {
            _factory = factory;
            _isolationLevel = isolationLevel;
        }

        public TDbContext Get<TDbContext>() where TDbContext : class, IDbContext
        {
            if (_contexts.TryGetValue(typeof(TDbContext), out var existing))
            {
                return (TDbContext)existing;
            }
            var context = _factory.CreateDbContext<TDbContext>();
            _contexts[typeof(TDbContext)] = context;
            if (_isolationLevel is { } level && context is DbContext efContext)
            {
                _transactions[context] = efContext.Database.BeginTransaction(level);
            }
            return context;
        }

        public int Commit()
        {
            var saved = 0;
            foreach (var context in _contexts.Values)
            {
                saved += context.SaveChanges();
                if (_transactions.Remove(context, out var transaction))
                {
                    transaction.Commit();
                    transaction.Dispose();
                }
            }
            return saved;
        }

        public void Dispose()
        {
            foreach (var transaction in _transactions.Values)
            {
                transaction.Dispose();
            }
            _transactions.Clear();
            foreach (var context in _contexts.Values)
            {
                (context as IDisposable)?.Dispose();
            }
            _contexts.Clear();
        }
    }
}
