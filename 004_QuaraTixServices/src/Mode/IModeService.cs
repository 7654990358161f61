/*
 * Reads and sets the current ModeId, and ModeChanged reports mode changes.
 */
using System;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.Modes;

namespace QuaraTix.Services.Mode;

public interface IModeService
{
    ModeId ModeId { get; set; }
    event EventHandler<ModeChangedEventArgs> ModeChanged;
}
