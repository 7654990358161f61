/*
 * Declares config persistence with explicit read-write and read-only DbContextScope openers, which
 * let callers group several repository calls in one scope.
 */
using EntityFramework.DbContextScope.Interfaces;
using QuaraTix.Models.Configs;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Configs.Repository;

public interface IConfigRepository
{
    IDbContextScope BeginScope();

    IDbContextReadOnlyScope BeginReadOnlyScope();

    IEnumerable<Config> GetConfigs();

    /// <summary>
    /// This overload is filtered to one VirtualAudioDevice; the parameterless overload takes no
    /// filter.
    /// </summary>
    IEnumerable<Config> GetConfigs(VirtualAudioDevice vad);

    IEnumerable<Config> GetSelectedConfigs();

    Config GetSelectedConfig(VirtualAudioDevice vad);

    Config CreateConfig(Config newConfig);

    void DeleteConfig(Guid configId);

    Config GetConfig(Guid configId);

    Config SetConfig(Config updatedConfig);

    Config SelectConfig(Guid configId);
}
