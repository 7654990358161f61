using QuaraTix.Models.Events.User;
using QuaraTix.Models.User;
using System;

namespace QuaraTix.Services.Users;

/// <summary>
/// A service for working with users.
/// </summary>
public interface IUserService
{
    /// <summary>
    /// Gets a current user.
    /// </summary>
    User User { get; }

    /// <summary>
    /// An event that fires when a user logged in.
    /// </summary>
    event EventHandler<UserEventArgs> LoggedIn;

    /// <summary>
    /// An event that fires when a user logged out.
    /// </summary>
    event EventHandler<UserEventArgs> LoggedOut;
}
