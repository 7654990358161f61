/*
 * Declares module acquisition as a single synchronous call that takes a ModuleInfo description and
 * returns a string result.
 */
using GG.Logging;
using GG.Services.ApplicationConfiguration;
using GG.Services.Locales;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.IO.Abstractions;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;

namespace GG.Services.DeviceModuleLoader.ModuleAcquisitionService
{
    public interface IModuleAcquisitionService
    {
        string AcquireModule(ModuleInfo moduleInfo);
    }
}
