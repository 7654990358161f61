/*
 * Declares fetching a SharedConfig asynchronously by its hash string.
 */
using QuaraTix.Models.SharedConfigs;
using System.Threading.Tasks;

namespace QuaraTix.Services.Configs;

public interface IConfigsImportService
{
    Task<SharedConfig> GetConfigAsync(string hash);
}
