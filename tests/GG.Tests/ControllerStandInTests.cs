using GG.API.Controllers;
using GG.Interop.Services.InputLib;
using GG.Interop.Services.Taskbar;
using GG.Models.InputLib;
using GG.Services.InputLib.Deployment;
using GG.Services.Taskbar;
using OSStandIns;

namespace GG.Tests;

/// <summary>What the taskbar and trigger routes hand on, as it reaches the operating-system stand-ins.</summary>
public class ControllerStandInTests
{
    /// <summary>
    /// The three calls each produce one input-library command, recorded in call order, and the
    /// indexed assertions below depend on that order.
    /// </summary>
    [Fact]
    public void Triggers_reach_the_input_library_as_24_byte_records_and_clear_as_an_8_byte_one()
    {
        using var host = new GGServicesHost();
        var controller = new UniversalTriggersController(host.Get<IInputLibDeploymentService>());
        var trigger = new UniversalTrigger
        {
            Trigger = new UniversalTriggerCombo { Type = 1, Page = 7, HIDCode = 0x0104, Modifier = 2, SupportsModifiers = 1 },
            TargetId = 12, Kind = UniversalTriggerKind.UT_KIND_SHORTCUT, Tie = UniversalTriggerTie.UT_TIE_CONFIG,
        };

        controller.Add([trigger]);
        controller.Remove([trigger]);
        controller.Clear();

        // The cast only holds while the host registers InputLibStandIn for this interface.
        var commands = ((InputLibStandIn)host.Get<IInputLibInteropService>()).Commands.ToArray();
        // Every command is expected on protocol 0, whether it adds, removes or clears.
        Assert.Equal([0u, 0u, 0u], commands.Select(c => c.Protocol));
        Assert.Equal([0, 0, 0, 0, 16, 0, 0, 0, 1, 1, 1, 7, 4, 1, 2, 0, 1, 0, 0, 0, 12, 0, 0, 0], commands[0].Data);
        // The first byte tells the commands apart: 0 for the add record above, 1 for the remove, 2
        // for the clear.
        Assert.Equal(1, commands[1].Data[0]);
        // Clear names no trigger, so its record is expected to be 8 bytes long, not 24.
        Assert.Equal(8, commands[2].Data.Length);
        Assert.Equal(2, commands[2].Data[0]);
    }

    [Fact]
    public void Notifications_and_icon_states_reach_the_tray()
    {
        using var host = new GGServicesHost();
        var controller = new TaskbarController(host.Get<ITaskbarService>());

        // Title and Text are expected to arrive together as one balloon entry, compared as a
        // tuple.
        controller.Notification(new TaskbarController.DisplayNotificationPayload { Title = "Clip saved", Text = "Saved", OnClickMode = 1 });
        // The tray's tooltip is expected to take the payload's HoverText.
        controller.Icon(new TaskbarController.SetIconPayload { HoverText = "Recording", IsRecording = true });

        var tray = (TaskbarStandIn)host.Get<IWindowsTaskbarService>();
        Assert.Contains(("Clip saved", "Saved"), tray.Balloons);
        Assert.Equal("Recording", tray.Tooltip);
    }
}
