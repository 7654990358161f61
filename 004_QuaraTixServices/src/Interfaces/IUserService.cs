/*
 * Exposes the current user and raises events carrying UserEventArgs when a user logs in or out.
 */
using QuaraTix.Models.Events.User;
using QuaraTix.Models.User;
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IUserService
    {
        public User User { get; }

        event EventHandler<UserEventArgs> LoggedIn;

        event EventHandler<UserEventArgs> LoggedOut;
    }
}
