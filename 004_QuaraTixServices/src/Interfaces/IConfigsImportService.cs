using QuaraTix.Models.SharedConfigs;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Interface for the import of configuration files.
    /// </summary>
    public interface IConfigsImportService
    {
        /// <summary>
        /// Gets the configuration for the corresponding hash.
        /// </summary>
        /// <param name="hash">The hash of the configuration.</param>
        Task<SharedConfig> GetConfigAsync(string hash);
    }
}
