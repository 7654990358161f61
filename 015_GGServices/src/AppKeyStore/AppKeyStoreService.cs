/*
 * Sits between callers and the AppKeyStore repository, turning entities into AppKeyStoreData
 * models. It checks app and key before any repository call. A blank or whitespace app or key
 * yields null, an empty list, false or an unsaved echo instead of an exception. CreateOrUpdate
 * looks up the row first, then updates its value or adds a new one; the lookup and the write are
 * separate repository calls, each with its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GG.Models.AppKeyStore;

namespace GG.Services.AppKeyStore
{
    /// <summary>
    /// Service for interacting with app key store repositories.
    /// </summary>
    public class AppKeyStoreService : IAppKeyStoreService
    {
        private readonly IAppKeyStoreRepository _repository;

        /// <summary>
        /// Creates a new instance of <see cref="AppKeyStoreService"/>.
        /// </summary>
        /// <param name="repository">Repository for app key store operations.</param>
        public AppKeyStoreService(IAppKeyStoreRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <inheritdoc />
        public AppKeyStoreData? GetByAppAndKey(string app, string key)
        {
            if (string.IsNullOrWhiteSpace(app) || string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            var entity = _repository.GetByAppAndKey(app, key);
            // A missing row passes through as null.
            return entity is not null ? MapToModel(entity) : null;
        }

        /// <inheritdoc />
        public IReadOnlyList<AppKeyStoreData> GetAllByApp(string app)
        {
            if (string.IsNullOrWhiteSpace(app))
            {
                return Array.Empty<AppKeyStoreData>();
            }

            // Returns a new list, which is empty when the app has no rows.
            return _repository.GetAllByApp(app)
                .Select(MapToModel)
                .ToList();
        }

        /// <inheritdoc />
        public (AppKeyStoreData appKeyStoreData, bool isNew) CreateOrUpdate(string app, string key, string value)
        {
            // Invalid input is not persisted. The caller gets an unsaved echo, with nulls turned
            // into empty strings, and isNew false.
            if (string.IsNullOrWhiteSpace(app) || string.IsNullOrWhiteSpace(key) || value is null)
            {
                return (new AppKeyStoreData
                {
                    App = app ?? string.Empty,
                    Key = key ?? string.Empty,
                    Value = value ?? string.Empty,
                    CreatedAt = DateTimeOffset.UtcNow,
                    UpdatedAt = DateTimeOffset.UtcNow
                }, false);
            }

            // An empty string is a valid value here. ("app", "theme", "") is stored as "", while a
            // null value only gets the echo above.
            var existing = _repository.GetByAppAndKey(app, key);
            // isNew is true only when no row existed before this call.
            bool isCreate = existing is null;
            Database.Entities.AppKeyStore entity;

            if (existing != null)
            {
                // The entity came from a read scope that is already disposed. Update attaches it
                // again in a new scope before saving.
                existing.Value = value;
                _repository.Update(existing);
                entity = existing;
            }
            else
            {
                entity = new Database.Entities.AppKeyStore
                {
                    App = app,
                    Key = key,
                    Value = value
                };
                _repository.Add(entity);
            }

            // The model's timestamps are whatever the entity holds after the repository call.
            return (MapToModel(entity), isCreate);
        }

        /// <inheritdoc />
        public bool Delete(string app, string key)
        {
            if (string.IsNullOrWhiteSpace(app) || string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            return _repository.Delete(app, key);
        }

        /// <summary>
        /// Copies App, Key, Value, CreatedAt and UpdatedAt one to one.
        /// </summary>
        private static AppKeyStoreData MapToModel(Database.Entities.AppKeyStore entity)
        {
            return new AppKeyStoreData
            {
                App = entity.App,
                Key = entity.Key,
                Value = entity.Value,
                CreatedAt = entity.CreatedAt,
                UpdatedAt = entity.UpdatedAt
            };
        }
    }
}
