/*
 * Exposes the enabled flag, a nullable selected profile and the profile list. The asynchronous
 * RegisterAsync pairs with a synchronous Unregister.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using QuaraTix.Models.Quickset;

namespace QuaraTix.Services.Quickset;

public interface IQuicksetService
{
    bool IsEnabled { get; }
    Profile? SelectedProfile { get; }
    IEnumerable<Profile> Profiles { get; }
    Task RegisterAsync();
    void Unregister();
}
