/*
 * Declares an awaitable export of a config id and name that yields a string.
 */
using System;
using System.Threading.Tasks;

namespace QuaraTix.Services.Configs;

public interface IConfigsExportService
{
    Task<string> ExportAsync(Guid id, string name);
}
