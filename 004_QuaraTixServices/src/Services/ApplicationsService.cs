/*
 * Provides create, read, update and delete operations for Application records stored through an
 * Entity Framework Core context obtained from DbContextScope. AutoMapper converts between the
 * database entity and the Application model. Each public write method opens its own serializable
 * transaction scope and does the work through a protected helper that joins that ambient scope. It
 * then commits by calling SaveChanges on the outer scope. Failures inside the transaction are
 * logged and rethrown as DataException, with the scope disposed without committing.
 * InsertNewGameFromPath also derives a free unique identifier from the executable's file name
 * before inserting.
 */
using AutoMapper;

using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;

using Microsoft.EntityFrameworkCore;

using QuaraTix.Database;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Services.Interfaces;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace QuaraTix.Services
{
    /// <inheritdoc />
    public class ApplicationsService : IApplicationsService
    {
        /// <summary>
        /// Prefix placed before the file name in identifiers generated by InsertNewGameFromPath,
        /// giving forms such as "-1_name".
        /// </summary>
        private const string USER_ADDED_UNIQUE_IDENTIFIER_STORE = "-1";

        private readonly ILogger _logger;
        private readonly IMapper _mapper;
        private readonly IDbContextScopeFactory _dbContextScopeFactory;


        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationsService"/> class.
        /// </summary>
        /// <param name="logger">The logging service.</param>
        /// <param name="mapper">The object mapping service.</param>
        /// <param name="dbContextScopeFactory">The service used to handle the creation and life cycle of DBContext related operations.</param>
        public ApplicationsService(ILogger logger, IMapper mapper, IDbContextScopeFactory dbContextScopeFactory)
        {
            _logger = logger;
            _mapper = mapper;
            _dbContextScopeFactory = dbContextScopeFactory;
        }

        /// <inheritdoc />
        public IEnumerable<Application> GetApplications()
        {
            using (_logger.TimeAnalysis())
            using (var dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable))
            {
                // ToList runs the query while the scope is still open. A deferred query returned
                // from here would run only after the context had been disposed.
                var applicationModels = dbContextScope.DbContexts.Get<IQuaraTixDbContext>()
                    .Applications
                    .ToList();

                return _mapper.Map<IEnumerable<Application>>(applicationModels);
            }
        }

        /// <summary>
        /// Inserts an application without transaction.
        /// If transaction support is needed, create one externally and commit once done. In case or error, perform rollback and handle the error.
        /// </summary>
        /// <param name="application">The application to insert.</param>
        /// <returns>The inserted application.</returns>
        protected virtual Application InsertApplicationWithoutTransaction(Application application)
        {
            // JoinExisting makes this scope reuse an ambient scope opened by a caller such as
            // InsertApplication, so the insert runs inside that caller's transaction. When no
            // ambient scope exists, it stands alone.
            using (_logger.TimeAnalysis())
            using (var dbContextScope = _dbContextScopeFactory.Create(DbContextScopeOption.JoinExisting))
            {
                var dbContext = dbContextScope.DbContexts.Get<IQuaraTixDbContext>();

                // convert to data model
                var applicationModel = _mapper.Map<QuaraTix.Database.Entities.Application>(application);

                // set ID first
                applicationModel.Id = Guid.NewGuid();

                // insert the application
                dbContext.Applications.Add(applicationModel);
                // Writes the new row. When joined to an outer transactional scope, the transaction
                // itself is committed only when that outer scope saves.
                dbContextScope.SaveChanges();

                // select it
                var dbApplication = dbContext.Applications.Find(applicationModel.Id);

                // Find checks tracked entities first, so the just-added entity is found by its new
                // Guid and mapped back to the model returned to the caller.
                return _mapper.Map<Application>(dbApplication);
            }
        }

        /// <inheritdoc />
        public Application InsertApplication(Application application)
        {
            using (_logger.TimeAnalysis())
            {
                // The null check sits outside the try, so callers get ArgumentNullException rather
                // than the wrapped DataException.
                if (application == null)
                {
                    throw new ArgumentNullException(nameof(application), $"{nameof(application)} parameter can't be null");
                }

                using (var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // The helper joins this scope, so its insert is part of this serializable
                        // transaction, which the next SaveChanges commits.
                        var new_application = InsertApplicationWithoutTransaction(application);
                        dbContextScope.SaveChanges();

                        return new_application;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"There was an error inserting a new application, rolling back transaction");
                        // Any failure, including one from the helper, is rethrown as DataException
                        // with the original as inner exception. The scope is then disposed without
                        // a completed save, so the transaction is not committed.
                        throw new DataException($"The application has not been created", ex);
                    }
                }
            }
        }

        /// <inheritdoc />
        public void DeleteApplication(Guid id)
        {
            using (_logger.TimeAnalysis())
            using (var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
            {
                var dbContext = dbContextScope.DbContexts.Get<IQuaraTixDbContext>();

                // Lookup, removal and save all run in the serializable transaction. Any exception
                // from them is logged and wrapped in DataException.
                try
                {
                    // get the application we should remove by its unique id
                    var dbApplication = dbContext.Applications.Find(id);
                    dbContext.Applications.Remove(dbApplication);

                    dbContextScope.SaveChanges();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"There was an error deleting the application {id}, rolling back transaction");
                    throw new DataException($"The application has not been deleted", ex);
                }
            }
        }

        /// <summary>
        /// Updates an application without transaction.
        /// If transaction support is needed, create one externally and commit once done. In case or error, perform rollback and handle the error.
        /// </summary>
        /// <param name="application">The application to update.</param>
        /// <returns>The updated application.</returns>
        protected virtual Application UpdateApplicationWithoutTransaction(Application application)
        {
            using (_logger.TimeAnalysis())
            using (var dbContextScope = _dbContextScopeFactory.Create(DbContextScopeOption.JoinExisting))
            {
                var dbContext = dbContextScope.DbContexts.Get<IQuaraTixDbContext>();

                // select it first
                var dbApplication = dbContext.Applications.Find(application.Id);

                // A missing row is reported as DataException. The public callers catch it and wrap
                // it in another DataException.
                if (dbApplication == null)
                {
                    throw new DataException($"The application to update with id: {application.Id} does not exist");
                }

                // Convert to database model
                QuaraTix.Database.Entities.Application applicationModel = _mapper.Map<QuaraTix.Database.Entities.Application>(application);

                // this is needed to ensure that changes in child collections are saved correctly
                dbContext.SetEntityState(dbApplication, EntityState.Modified);

                // update it
                dbContext.SetValues(dbApplication, applicationModel);
                dbContextScope.SaveChanges();

                // Query and return updated application
                var updatedApplication = dbContext.Applications.Find(application.Id);
                // The entity is looked up again after saving and mapped back, so the caller
                // receives the model built from the context's current values.
                return _mapper.Map<Application>(updatedApplication);
            }
        }

        /// <inheritdoc />
        public Application UpdateApplication(Application application)
        {
            using (_logger.TimeAnalysis())
            {
                if (application == null)
                {
                    throw new ArgumentNullException(nameof(application), $"{nameof(application)} parameter can't be null");
                }

                using (var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // Runs the update inside this transaction. The DataException the helper
                        // throws for an unknown Id is caught below and wrapped again.
                        var updated_application = UpdateApplicationWithoutTransaction(application);
                        dbContextScope.SaveChanges();

                        return updated_application;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"There was an error updating application {application.Id}, rolling back transaction");
                        throw new DataException($"The application has not been updated", ex);
                    }
                }
            }
        }

        /// <inheritdoc />
        public Application InsertOrUpdateApplication(Application application)
        {
            using (_logger.TimeAnalysis())
            {
                if (application == null)
                {
                    throw new ArgumentNullException(nameof(application), $"{nameof(application)} parameter can't be null");
                }

                using (var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
                {
                    var dbContext = dbContextScope.DbContexts.Get<IQuaraTixDbContext>();
                    try
                    {
                        // Matching goes first by Id, then by UniqueIdentifier. SingleOrDefault
                        // throws if several rows share the identifier, and the catch turns that
                        // into DataException.
                        var dbApplication = dbContext.Applications.Find(application.Id);

                        if (dbApplication == null)
                        {
                            dbApplication = dbContext.Applications.SingleOrDefault(a => a.UniqueIdentifier == application.UniqueIdentifier);
                        }

                        Application upsertedApplication;
                        // Example: an application with an unknown Id but an existing
                        // UniqueIdentifier takes the update branch, using the stored row's Id.
                        if (dbApplication == null)
                        {
                            // insert
                            upsertedApplication = InsertApplicationWithoutTransaction(application);
                        }
                        else
                        {
                            // update
                            application.Id = dbApplication.Id;
                            // The caller's object had its Id replaced by the stored one just
                            // above, so the helper finds the row, and the caller sees the changed
                            // Id afterwards.
                            upsertedApplication = UpdateApplicationWithoutTransaction(application);
                        }

                        // Both branches join this scope, so this single save commits whichever one
                        // ran.
                        dbContextScope.SaveChanges();

                        return upsertedApplication;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"There was an error inserting or updating application {application.Id} (unique identifier {application.UniqueIdentifier}), rolling back transaction");
                        throw new DataException($"The application has not been created or updated", ex);
                    }
                }
            }
        }

        /// <inheritdoc />
        public Application InsertNewGameFromPath(string path)
        {
            using (_logger.TimeAnalysis())
            {
                // A null or empty path gives ArgumentNullException before any transaction opens.
                if (string.IsNullOrEmpty(path))
                {
                    throw new ArgumentNullException(nameof(path), $"{nameof(path)} parameter can't be null or empty");
                }

                string directory = Path.GetDirectoryName(path);
                string name = Path.GetFileNameWithoutExtension(path);
                // Rejects paths lacking a directory part or a file name. For example, a bare
                // "game.exe" yields an empty directory and fails here.
                if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException($"{nameof(path)} does not have a directory and name part", nameof(path));
                }

                using (var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
                {
                    var dbContext = dbContextScope.DbContexts.Get<IQuaraTixDbContext>();
                    try
                    {
                        // Find an available unique identifier
                        string uniqueIdentifier;
                        string uniqueIdentifierPrefix = $"{USER_ADDED_UNIQUE_IDENTIFIER_STORE}_{name}";
                        // Probes candidates in order until one is unused. For name "game" they are
                        // "-1_game", "-1_game_2", "-1_game_3" and so on, with no suffix for index
                        // 1. The loop ends only on a free identifier or an exception.
                        for (int index = 1; /* No exit */; index++)
                        {
                            uniqueIdentifier = (index == 1) ? uniqueIdentifierPrefix : $"{uniqueIdentifierPrefix}_{index}";

                            // SingleOrDefault throws if several rows already hold this identifier,
                            // which leads to the catch below.
                            var dbApplication = dbContext.Applications.SingleOrDefault(a => a.UniqueIdentifier == uniqueIdentifier);
                            if (dbApplication == null)
                            {
                                // Found an available unique identifier
                                break;
                            }
                        }

                        // Create the new application
                        var application = new Application()
                        {
                            Name = name,
                            ExectuablePath = path,
                            Directory = directory,
                            UniqueIdentifier = uniqueIdentifier
                        };

                        // The insert joins this scope, so the following save commits the row with
                        // the identifier chosen above.
                        var insertedApplication = InsertApplicationWithoutTransaction(application);

                        dbContextScope.SaveChanges();

                        return insertedApplication;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"There was an error inserting or updating application with path {path}, rolling back transaction");
                        throw new DataException($"The application has not been created", ex);
                    }
                }
            }
        }
    }
}
