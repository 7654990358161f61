/*
 * Declares storage of sub-apps as database entities: read all, create one from a
 * SubAppConfiguration and get back the new entity, and write back an updated entity. The entity
 * type is written fully qualified to keep it apart from other SubApp types in scope.
 */
using GG.Database;
using GG.Database.Entities;
using GG.Models.SubApps;
using GG.Services.ApplicationConfiguration;
using Mapster;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.IO.Abstractions;

namespace GG.Services.SubApps;

public interface ISubAppsRepository
{
    IEnumerable<GG.Database.Entities.SubApp> GetSubApps();

    GG.Database.Entities.SubApp CreateSubApp(SubAppConfiguration subAppConfiguration);

    void UpdateSubApp(GG.Database.Entities.SubApp subApp);
}
