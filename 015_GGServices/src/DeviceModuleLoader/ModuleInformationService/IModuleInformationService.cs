/*
 * Declares asynchronous retrieval of the modules manifest, together with a ClearCache call that
 * suggests fetched state may be kept between calls and can be discarded on demand.
 */
using GG.Logging;
using GG.Services.OSInfo;
using GG.Services.Locales;
using Microsoft.Win32;
using Segment.Serialization;
using Semver;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Reflection.Metadata;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace GG.Services.DeviceModuleLoader.ModuleInformationService
{
    public interface IModuleInformationService
    {
        Task<ModulesManifest> GetModulesManifest();
        void ClearCache();
    }
}
