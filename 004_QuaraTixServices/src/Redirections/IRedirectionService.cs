/*
 * Starts redirection, holds the mic player toggle, and exposes the current mode as read-only along
 * with its change event.
 */
using System;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Modes;

namespace QuaraTix.Services.Redirections;

public interface IRedirectionService
{
    void Start();
    bool IsMicPlayerEnabled { get; set; }
    ModeId ModeId { get; }
    event EventHandler<ModeChangedEventArgs> ModeChanged;
}
