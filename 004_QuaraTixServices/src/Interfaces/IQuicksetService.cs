/*
 * Declares an enabled flag, the selected profile and the profile list, with asynchronous
 * registration paired with a synchronous Unregister.
 */
using QuaraTix.Models.Quickset;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces;

public interface IQuicksetService
{
    bool IsEnabled { get; }

    Profile SelectedProfile { get; }

    IEnumerable<Profile> Profiles { get; }

    Task RegisterAsync();

    void Unregister();
}
