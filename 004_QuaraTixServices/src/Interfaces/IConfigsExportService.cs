using System;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Service for exporting configuration files.
    /// </summary>
    public interface IConfigsExportService
    {
        /// <summary>
        /// Exports the specified configuration.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="ArgumentException">Cannot export this config because it doesn't exist - id</exception>
        Task<string> ExportAsync(Guid id, string name);
    }
}
