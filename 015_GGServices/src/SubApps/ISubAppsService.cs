/*
 * Declares the sub-app lifecycle as callers see it. This covers listing and looking up sub-apps,
 * enabling with optional extra arguments, disabling, checking whether one is running, marking it
 * ready, registering metadata alongside separate secret metadata, enabling named features, and
 * creating from a configuration. Every per-app call is keyed by the sub-app name string.
 * AutoStartOldGG is a separate entry point with its own optional argument array.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using GG.Logging;
using GG.Models.OverlayNotification;
using GG.Models.SubApps;
using GG.Models.WebSocket;
using GG.Services.ApplicationConfiguration;
using GG.Services.ApplicationSettings;
using GG.Services.CoreProps;
using GG.Services.Locales;
using GG.Services.Socket.Server;
using GG.Services.Utilities;
using Mapster;
using Microsoft.Extensions.Configuration;
using File = System.IO.File;
using SemVersion = Semver.SemVersion;

namespace GG.Services.SubApps
{
    public interface ISubAppsService
    {
        IEnumerable<SubApp> GetSubApps();
        SubApp GetSubApp(string name);
        void AutoStartOldGG(string[] oldGGArgs = null);
        /// <summary>
        /// additionalArgs defaults to null, so callers without extra arguments can leave it out.
        /// </summary>
        void EnableSubApp(string name, string[] additionalArgs = null);
        void DisableSubApp(string name);
        bool IsSubAppRunning(string name);
        void SetSubAppReady(string name);
        void RegisterSubApp(string name, SubAppMetadata metadata, SubAppSecretMetadata secretMetadata);
        void EnableSubAppFeature(string name, string featureName);
        void CreateSubApp(SubAppConfiguration subAppConfiguration);
    }
}
