/*
 * Stores string settings by key in the database and returns them as KeyValuePair DTOs. Each public
 * method runs inside a timing scope from the logger and checks its arguments first. Insert and
 * Update build a DTO stamped with the local clock and pass it to a private overload that does the
 * database work. Every database call opens its own scope: GetSetting uses a read-only serializable
 * transaction, while Delete and the private Insert and Update open a writable serializable
 * transaction and commit it with SaveChanges. Failures other than argument errors are logged and
 * rethrown as DataException, with the original as the inner exception.
 */
using System;
using System.Data;
using Microsoft.EntityFrameworkCore;
using QuaraTix.Database;
using QuaraTix.Logging;
using QuaraTix.Models.Entities;
using QuaraTix.Models.KeysValues;
using QuaraTix.Services.Interfaces;
using EntityFramework.DbContextScope.Interfaces;
using KeyValuePair = QuaraTix.Models.KeysValues.KeyValuePair;

#nullable enable

namespace QuaraTix.Services.Services
{
    public class KeyValueService : IKeyValueService
        {
            private readonly ILogger _logger;
            private readonly IDbContextScopeFactory _dbContextScopeFactory;

            public KeyValueService(ILogger logger, IDbContextScopeFactory dbContextFactory)
            {
                _logger = logger;
                _dbContextScopeFactory = dbContextFactory;
            }

            /// <summary>
            /// Returns null when no row has this key; Find treats the key as the primary key value,
            /// so at most one row can match.
            /// </summary>
            public KeyValuePair? GetSetting(string key)
            {
                using (_logger.TimeAnalysis())
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        throw new ArgumentException("Name parameter can't be null or empty", nameof(key));
                    }

                    using IDbContextReadOnlyScope readOnlyScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
                    var quaraTixDbContext = readOnlyScope.DbContexts.Get<IQuaraTixDbContext>();

                    var setting = quaraTixDbContext.KeysValues.Find(key);

                    return setting?.ToDto();
                }
            }

            public KeyValuePair Insert(string key, string value)
            {
                using (_logger.TimeAnalysis())
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        throw new ArgumentException($"{nameof(key)} cannot be null or empty");
                    }

                    if (value == null)
                    {
                        throw new ArgumentNullException(nameof(value), $"{nameof(value)} cannot be null");
                    }

                    // CreatedAt and UpdatedAt come from two separate DateTime.Now reads, so they
                    // can differ by a few ticks, and both are local time, not UTC.
                    var keyValue = new KeyValuePair()
                    {
                        Key = key,
                        Value = value,
                        CreatedAt = DateTime.Now,
                        UpdatedAt = DateTime.Now
                    };

                    return Insert(keyValue);
                }
            }

            public KeyValuePair Update(string key, string value)
            {
                using (_logger.TimeAnalysis())
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        throw new ArgumentException($"{nameof(key)} cannot be null or empty");
                    }

                    if (value == null)
                    {
                        throw new ArgumentNullException(nameof(value), $"{nameof(value)} cannot be null");
                    }

                    // Only Key, Value and UpdatedAt are set here; the private Update finds the
                    // stored row by Key and overwrites it with the values of this DTO's entity.
                    var keyValue = new KeyValuePair()
                    {
                        Key = key,
                        Value = value,
                        UpdatedAt = DateTime.Now
                    };

                    return Update(keyValue);
                }
            }

            public void Delete(string key)
            {
                using (_logger.TimeAnalysis())
                {
                    using IDbContextScope scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);

                    // Delete does not check the key. The key goes straight to Find, and any
                    // exception from the lookup, Remove or SaveChanges is logged and rethrown as
                    // DataException.
                    var quaraTixDbContext = scope.DbContexts.Get<IQuaraTixDbContext>();
                    try
                    {
                        var setting = quaraTixDbContext.KeysValues.Find(key);
                        quaraTixDbContext.KeysValues.Remove(setting!);

                        // SaveChanges commits the serializable transaction; if it throws, nothing
                        // is committed and the scope is disposed on leaving the using block.
                        scope.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, $"There was an error deleting the setting {key}, rolling back transaction");

                        throw new DataException($"The setting has not been deleted", e);
                    }
                }
            }

            private KeyValuePair Insert(KeyValuePair setting)
            {
                // Guards against a default (null) setting before any scope is opened.
                if (setting == default)
                {
                    throw new ArgumentNullException(nameof(setting), $"{nameof(setting)} parameter can't be null");
                }

                using IDbContextScope scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);

                var quaraTixDbContext = scope.DbContexts.Get<IQuaraTixDbContext>();
                try
                {
                    // ToEntity converts the DTO into the entity type that the KeysValues set
                    // stores.
                    var entity = setting.ToEntity();

                    quaraTixDbContext.KeysValues.Add(entity);
                    scope.SaveChanges();

                    // After the commit, the row is read back by key through the same context so
                    // the returned DTO shows what was stored; the null-forgiving operator assumes
                    // the row is found.
                    return quaraTixDbContext.KeysValues.Find(entity.Key)?.ToDto()!;
                }
                catch (ArgumentException e)
                {
                    // Argument errors are logged and rethrown unchanged, so callers still see an
                    // ArgumentException; every other exception is wrapped by the handler below.
                    _logger.Error(e, $"There was an error inserting a new setting, rolling back transaction");

                    throw;
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"There was an error inserting a new setting, rolling back transaction");

                    throw new DataException($"The setting has not been created", e);
                }
            }

            private KeyValuePair Update(KeyValuePair setting)
            {
                if (setting == default)
                {
                    throw new ArgumentNullException(nameof(setting), $"{nameof(setting)} parameter can't be null");
                }

                using IDbContextScope scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);

                var quaraTixDbContext = scope.DbContexts.Get<IQuaraTixDbContext>();
                try
                {
                    // Loads the existing row into the context so it can be marked Modified and
                    // overwritten with the new values.
                    var entityUpdated = quaraTixDbContext.KeysValues.Find(setting.Key);

                    if (entityUpdated == default)
                    {
                        // This DataException is thrown inside the try, so the general handler
                        // below logs it and wraps it in a second DataException that carries this
                        // message as its inner exception.
                        throw new DataException("The setting to update with name: " + setting.Key + " does not exist");
                    }

                    var entity = setting.ToEntity();

                    // The loaded row is marked Modified and then given the new entity's values;
                    // SaveChanges commits both in the same transaction.
                    quaraTixDbContext.SetEntityState(entityUpdated, EntityState.Modified);
                    quaraTixDbContext.SetValues(entityUpdated, entity);
                    scope.SaveChanges();

                    // The row is read back after the commit so the result reflects the stored
                    // values.
                    return quaraTixDbContext.KeysValues.Find(setting.Key)?.ToDto()!;
                }
                catch (ArgumentException e)
                {
                    _logger.Error(e, $"There was an error updating setting {setting.Key}, rolling back transaction");

                    throw;
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"There was an error updating setting {setting.Key}, rolling back transaction");

                    throw new DataException($"The setting has not been updated", e);
                }
            }
    }
}
