/*
 * Reads, upserts and clears app update metadata kept as key/value rows in the AppUpdateMetadata
 * table, and maps those rows to and from an AppUpdateMetadata model. Each public method opens its
 * own serializable transaction scope from the injected factory, so the repository keeps no state
 * between calls. Reading turns absent or unparsable values into empty strings, false or 0. Storing
 * writes every model field under a fixed key, updating rows that exist and adding the others.
 * Clearing deletes all rows, so the next read returns only defaults.
 */
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Models.AppUpdate;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AppUpdateMetadataEntity = GG.Database.Entities.AppUpdateMetadata;

namespace GG.Services.AppUpdate
{
    public class AppUpdateMetadataRepository : IAppUpdateMetadataRepository
    {
        /// <summary>
        /// Row keys used for both reading and writing; renaming one orphans rows already stored
        /// under the old key.
        /// </summary>
        private const string VersionKey = "VERSION";
        private const string TypeKey = "TYPE";
        private const string InstallerUrlKey = "URL";
        private const string ChecksumKey = "CHECKSUM";
        private const string PlatformKey = "PLATFORM";
        private const string PlatformVersionKey = "OS_VERSION";
        private const string UpdateAvailableKey = "UPDATE_AVAILABLE";
        private const string FileSizeKey = "FILE_SIZE";
        private const string AppNameKey = "APP_NAME";
        private const string PageUrlKey = "PAGE_URL";
        private const string IsUpdateDownloadReadyKey = "IS_UPDATE_DOWNLOAD_READY";
        private const string IsUpdateInstallReadyKey = "IS_UPDATE_INSTALL_READY";
        private const string IsUpdateDownloadingKey = "IS_UPDATE_DOWNLOADING";
        private const string FailureCountKey = "FAILURE_COUNT";
        private const string ApplicationKey = "APPLICATION";

        private readonly IDbContextScopeFactory _dbContextScopeFactory;

        public AppUpdateMetadataRepository(IDbContextScopeFactory dbContextScopeFactory)
        {
            _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
        }

        public AppUpdateMetadata GetAppUpdateMetadata()
        {
            // A read-only serializable transaction loads every row as one consistent snapshot,
            // even if a store runs at the same time.
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);

            // Keys must be unique across rows, because ToDictionary throws on a duplicate key.
            var metadata = scope.DbContexts.Get<IGGDbContext>().AppUpdateMetadata.ToDictionary(
                r => r.Key,
                r => r.Value);

            // A missing string key yields "". A missing or unparsable flag or number yields false
            // or 0: GetValueOrDefault returns null, TryParse(null) fails, and for example a stored
            // "yes" reads as false.
            return new AppUpdateMetadata
            {
                Application = metadata.GetValueOrDefault(ApplicationKey, ""),
                Version = metadata.GetValueOrDefault(VersionKey, ""),
                Type = metadata.GetValueOrDefault(TypeKey, ""),
                InstallerURL = metadata.GetValueOrDefault(InstallerUrlKey, ""),
                Checksum = metadata.GetValueOrDefault(ChecksumKey, ""),
                Platform = metadata.GetValueOrDefault(PlatformKey, ""),
                OSVersion = metadata.GetValueOrDefault(PlatformVersionKey, ""),
                ApplicationName = metadata.GetValueOrDefault(AppNameKey, ""),
                PageURL = metadata.GetValueOrDefault(PageUrlKey, ""),
                UpdateAvailable = bool.TryParse(metadata.GetValueOrDefault(UpdateAvailableKey), out var updateAvailable) && updateAvailable,
                FileSize = long.TryParse(metadata.GetValueOrDefault(FileSizeKey), out var fileSize) ? fileSize : 0,
                IsUpdateDownloadReady = bool.TryParse(metadata.GetValueOrDefault(IsUpdateDownloadReadyKey), out var isUpdateDownloadReady) && isUpdateDownloadReady,
                IsUpdateInstallReady = bool.TryParse(metadata.GetValueOrDefault(IsUpdateInstallReadyKey), out var isUpdateInstallReady) && isUpdateInstallReady,
                IsUpdateDownloading = bool.TryParse(metadata.GetValueOrDefault(IsUpdateDownloadingKey), out var isUpdateDownloading) && isUpdateDownloading,
                FailureCount = int.TryParse(metadata.GetValueOrDefault(FailureCountKey), out var failureCount) ? failureCount : 0,
            };
        }

        /// <summary>
        /// Upserts exactly the fifteen keys below; rows under any other key are left untouched.
        /// </summary>
        public void StoreAppUpdateMetadata(AppUpdateMetadata metadata)
        {
            // bool.ToString writes "True" or "False", which bool.TryParse in GetAppUpdateMetadata
            // reads back as the same value.
            var values = new Dictionary<string, string>
            {
                [VersionKey] = metadata.Version,
                [TypeKey] = metadata.Type,
                [InstallerUrlKey] = metadata.InstallerURL.ToString(),
                [ChecksumKey] = metadata.Checksum,
                [PlatformKey] = metadata.Platform,
                [PlatformVersionKey] = metadata.OSVersion,
                [UpdateAvailableKey] = metadata.UpdateAvailable.ToString(),
                [FileSizeKey] = metadata.FileSize.ToString(),
                [AppNameKey] = metadata.ApplicationName,
                [PageUrlKey] = metadata.PageURL.ToString(),
                [IsUpdateDownloadReadyKey] = metadata.IsUpdateDownloadReady.ToString(),
                [IsUpdateInstallReadyKey] = metadata.IsUpdateInstallReady.ToString(),
                [IsUpdateDownloadingKey] = metadata.IsUpdateDownloading.ToString(),
                [FailureCountKey] = metadata.FailureCount.ToString(),
                [ApplicationKey] = metadata.Application
            };

            // The load and the later writes share one serializable transaction, so no other writer
            // can add or change rows between them.
            using var scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            var db = scope.DbContexts.Get<IGGDbContext>();
            // Existing rows are indexed by key so each value either updates its tracked entity or
            // becomes a new row.
            var existingMetadata = db.AppUpdateMetadata.ToDictionary(
                r => r.Key,
                r => r);
            foreach (var (key, value) in values)
            {
                if (existingMetadata.TryGetValue(key, out var entity))
                {
                    // The entity is copied with only Value changed, and that copy's values are
                    // applied to the tracked entity so it is saved as an update.
                    db.SetValues(entity, entity with { Value = value });
                }
                else
                {
                    db.AppUpdateMetadata.Add(new AppUpdateMetadataEntity { Key = key, Value = value });
                }
            }
            // All updates and inserts are saved together in one call inside the transaction.
            scope.SaveChanges();
        }

        public void ClearAppUpdateMetadata()
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);

            var db = scope.DbContexts.Get<IGGDbContext>();
            // Deletes every row loaded from the table; after this GetAppUpdateMetadata returns
            // only empty strings, false and 0.
            db.AppUpdateMetadata.RemoveRange(db.AppUpdateMetadata);

            scope.SaveChanges();
        }
    }
}
