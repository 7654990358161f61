/*
 * Resolves the folder of an installed device module from the install path, a fixed devices folder
 * and the module's id and version, and throws if that folder is absent.
 */
using System.IO.Abstractions;
using GG.Models.Exceptions;
using GG.Services.ApplicationConfiguration;

namespace GG.Services.DeviceModuleLoader.ModuleAcquisitionService;

public class ModuleAcquisitionService : IModuleAcquisitionService
{
    private const string DevicesFolderName = "devices";
    private readonly IFileSystem _fileSystem;
    private readonly IApplicationConfigurationService _applicationConfigurationService;

    public ModuleAcquisitionService(IFileSystem fileSystem, IApplicationConfigurationService applicationConfigurationService)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
    }

    public string AcquireModule(ModuleInfo moduleInfo)
    {
        // For Id "mouse" and Version "1.0.2" this gives <InstallPath>/devices/mouse/1.0.2; only
        // the directory's existence is checked, not its contents.
        var modulePath = _fileSystem.Path.Combine(
            _applicationConfigurationService.InstallPath,
            DevicesFolderName,
            moduleInfo.Id,
            moduleInfo.Version);

        if (_fileSystem.Directory.Exists(modulePath))
        {
            return modulePath;
        }

        // A missing folder surfaces as DeviceModuleNotFoundException rather than as a null path.
        throw new DeviceModuleNotFoundException($"Device module '{moduleInfo.Id}' was not found at '{modulePath}'.");
    }
}
