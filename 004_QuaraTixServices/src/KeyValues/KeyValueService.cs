/*
 * Stores string settings in a key/value table through Entity Framework Core, using DbContextScope
 * with serializable transactions. The public methods validate their arguments and build a
 * KeyValuePair DTO. The private Insert and Update overloads convert the DTO to an entity, save it,
 * and re-read the row to return it. Write failures are logged and rethrown as DataException,
 * except that ArgumentException passes through unchanged. Each call opens and disposes its own
 * scope, so no context is shared between calls.
 */
using System;
using System.Data;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.EntityFrameworkCore;
using QuaraTix.Database;
using QuaraTix.Logging;
using QuaraTix.Models.Entities;
using QuaraTix.Models.KeysValues;
using KeyValuePair = QuaraTix.Models.KeysValues.KeyValuePair;

namespace QuaraTix.Services.KeyValues
{
    public class KeyValueService : IKeyValueService
    {
        /// <summary>
        /// Records errors and wraps each public call in a timing measurement.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Creates a fresh context scope for every call. No scope is kept between calls.
        /// </summary>
        private readonly IDbContextScopeFactory _dbContextScopeFactory;

        public KeyValueService(ILogger logger, IDbContextScopeFactory dbContextFactory)
        {
            _logger = logger;
            _dbContextScopeFactory = dbContextFactory;
        }

        #region Public Methods

        /// <summary>
        /// Gets a setting with the given name
        /// </summary>
        /// <param name="key">The name of the setting to get</param>
        public KeyValuePair GetSetting(string key)
        {
            // The timing measurement ends when the method returns or throws, because the using
            // variable is disposed at the end of the method.
            using var timeAnalysis = _logger.TimeAnalysis();
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Name parameter can't be null or empty", nameof(key));
            }

            // A read-only scope is enough here, since nothing is saved.
            using var context = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);

            // Find looks the row up by its primary key. It returns null when the key is absent,
            // and the null-conditional operator then returns null instead of a DTO.
            return context.DbContexts.Get<IQuaraTixDbContext>().KeysValues.Find(key)?.ToDto();
        }

        /// <summary>
        /// Inserts a new setting to the database
        /// </summary>
        /// <param name="key">The setting's key</param>
        /// <param name="value">The setting's value</param>
        /// <returns>The KeyValuePair with the inserted value</returns>
        public KeyValuePair Insert(string key, string value)
        {
            using var timeAnalysis = _logger.TimeAnalysis();
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key cannot be null or empty");
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), "value cannot be null");
            }

            // Both timestamps use local time. Callers only supply the key and value.
            var newSetting = new KeyValuePair
            {
                Key = key,
                Value = value,
                CreatedAt = DateTime.Now,
                UpdatedAt = DateTime.Now
            };

            // Calls the private overload, which opens the write transaction.
            return Insert(newSetting);
        }

        /// <summary>
        /// Updates a setting that exists in the database. 
        /// </summary>
        /// <param name="key">The setting's key</param>
        /// <param name="value">The setting's value</param>
        /// <returns>The KeyValuePair with the updated value</returns>
        public KeyValuePair Update(string key, string value)
        {
            using var timeAnalysis = _logger.TimeAnalysis();
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key cannot be null or empty");
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), "value cannot be null");
            }

            // CreatedAt is left unset here because only the update time is meant to change.
            var newSetting = new KeyValuePair
            {
                Key = key,
                Value = value,
                UpdatedAt = DateTime.Now
            };

            return Update(newSetting);
        }

        /// <summary>
        /// Deletes a setting that exists in the database
        /// </summary>
        /// <param name="key">The setting's key</param>
        public void Delete(string key)
        {
            // The key is not validated here. A null or missing key is handled through the catch
            // below.
            using var timeAnalysis = _logger.TimeAnalysis();
            using var context = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            var quaraTixDbContext = context.DbContexts.Get<IQuaraTixDbContext>(); 

            try
            {
                // If the key does not exist, Find returns null and the following Remove fails. The
                // catch reports that failure as a DataException.
                var setting = quaraTixDbContext.KeysValues.Find(key);
                quaraTixDbContext.KeysValues.Remove(setting);
                // If SaveChanges is never reached, the scope is disposed without saving, so
                // nothing is deleted.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"There was an error deleting the setting {key}, rolling back transaction");
                // The original exception is kept as the inner exception so the cause can still be
                // inspected.
                throw new DataException("The setting has not been deleted", ex);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Shared by the public Insert after that method has validated the key and value. The null
        /// check protects any other caller.
        /// </summary>
        private KeyValuePair Insert(KeyValuePair setting)
        {
            if (setting == null)
            {
                throw new ArgumentNullException(nameof(setting), "setting parameter can't be null");
            }

            using var context = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            var quaraTixDbContext = context.DbContexts.Get<IQuaraTixDbContext>();

            try
            {
                var entry = setting.ToEntity();
                quaraTixDbContext.KeysValues.Add(entry);
                context.SaveChanges();
                // Re-reads by key after saving so the caller gets the DTO as it is now tracked and
                // stored, rather than the object it passed in.
                return quaraTixDbContext.KeysValues.Find(entry.Key)?.ToDto();
            }
            catch (ArgumentException ex)
            {
                _logger.Error(ex, "There was an error inserting a new setting, rolling back transaction");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was an error inserting a new setting, rolling back transaction");
                throw new DataException("The setting has not been created", ex);
            }
        }

        private KeyValuePair Update(KeyValuePair setting)
        {
            if (setting == null)
            {
                throw new ArgumentNullException(nameof(setting), "setting parameter can't be null");
            }

            using var context = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            var quaraTixDbContext = context.DbContexts.Get<IQuaraTixDbContext>(); 
            QuaraTix.Models.Entities.KeyValuePair entry;

            try
            {
                // The row must already exist. Update never creates a setting.
                entry = quaraTixDbContext.KeysValues.Find(setting.Key);

                if (entry == null)
                {
                    // This DataException is thrown inside the try block, so the general catch
                    // below wraps it. The caller receives "The setting has not been updated" with
                    // this message as the inner exception.
                    throw new DataException("The setting to update with name: " + setting.Key + " does not exist");
                }

                var entryToUpdate = setting.ToEntity();

                // The tracked entity is marked Modified and then handed to SetValues with the
                // converted DTO, before anything is saved.
                quaraTixDbContext.SetEntityState(entry, EntityState.Modified);
                quaraTixDbContext.SetValues(entry, entryToUpdate);
                context.SaveChanges();

                // Re-reads the row so the returned DTO reflects what was saved.
                return quaraTixDbContext.KeysValues.Find(setting.Key)?.ToDto();
            }
            catch (ArgumentException ex)
            {
                _logger.Error(ex, $"There was an error updating setting {setting.Key}, rolling back transaction");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"There was an error updating setting {setting.Key}, rolling back transaction");
                throw new DataException("The setting has not been updated", ex);
            }
        }

        #endregion
    }
}
