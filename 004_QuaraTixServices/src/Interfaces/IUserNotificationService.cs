/*
 * Declares events raised when a user logs in or logs out.
 */
using QuaraTix.Models.Events.User;
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IUserNotificationService
    {
        event EventHandler<UserEventArgs> LoggedIn;
        event EventHandler<UserEventArgs> LoggedOut;
    }
}
