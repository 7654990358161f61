/*
 * Declares storage access for application settings held as ApplicationSetting database entities:
 * read all of them, read one by key, and write back a modified entity.
 */
using GG.Database;
using GG.Database.Entities;
using EntityFramework.DbContextScope.Interfaces;
using Mapster;
using System.Collections.Generic;
using GG.Logging;

namespace GG.Services.ApplicationSettings
{
    public interface IApplicationSettingsRepository
    {
        IEnumerable<ApplicationSetting> GetApplicationSettings();
        ApplicationSetting GetApplicationSetting(string key);
        void UpdateApplicationSetting(ApplicationSetting applicationSetting);
    }
}
