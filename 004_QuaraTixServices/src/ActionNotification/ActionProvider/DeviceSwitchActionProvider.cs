/*
 * Supplies five hardware-triggered actions, each of which switches one audio device role to its
 * next device. The base ActionProvider, given the websocket service, exposes them. The list is
 * built once at construction, and GetActions hands out that same list on every call. Running an
 * action calls the device change handler with the role fixed when the action was built.
 */
using QuaraTix.Models.EventsActions;
using QuaraTix.Models.SubAppActions.Action;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.EventActionHandlers.DeviceChange;
using QuaraTix.Services.GGWebSocket;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Services.ActionNotification.ActionProvider;

public class DeviceSwitchActionProvider: ActionProvider
{
    private readonly IDeviceChangeActionHandler _deviceChangeActionHandler;
    private readonly List<IActionBase> _actions;
    
    public DeviceSwitchActionProvider(
        IDeviceChangeActionHandler deviceChangeActionHandler,
        IGGWebSocketService ggWebSocketService)
        :base(ggWebSocketService)
    {
        // A null handler fails here with ArgumentNullException, not later when a hardware action
        // first fires.
        _deviceChangeActionHandler = deviceChangeActionHandler ?? throw new ArgumentNullException(nameof(deviceChangeActionHandler));
        
        // Built once; changes a caller makes to the returned list are seen by every later caller.
        _actions = CreateActions();
    }
    
    public override List<IActionBase> GetActions()
    {
        return _actions;
    }
    
    /// <summary>
    /// Each call builds a new list of new action objects. The lambdas read
    /// _deviceChangeActionHandler when they run, not when they are created, and they ignore their
    /// value argument.
    /// </summary>
    public List<IActionBase> CreateActions()
    {
        // Mic cycling targets ChatCapture while chat cycling targets ChatRender. Every entry
        // reports ActionSource.Hardware.
        var eventActionsList = new List<IActionBase>
        {
            new DeviceSwitchCycling(
                new Guid("{E5DE1881-86A8-4DE3-A63D-611F35609962}"),
                Constants.Actions.GameDeviceSwitchCycling,
                DeviceRole.Game,
                EventAction.GameNextDevice,
                value => _deviceChangeActionHandler.SetNextDevice(DeviceRole.Game, ActionSource.Hardware)),
            new DeviceSwitchCycling(
                new Guid("{D8A2D588-D64C-4D89-B6D8-3BE2E47FDBE2}"),
                Constants.Actions.ChatDeviceSwitchCycling,
                DeviceRole.ChatRender,
                EventAction.ChatNextDevice,
                value => _deviceChangeActionHandler.SetNextDevice(DeviceRole.ChatRender, ActionSource.Hardware)),
            new DeviceSwitchCycling(
                new Guid("{949E1696-F913-46E1-BA96-E21B4D8EB3B2}"),
                Constants.Actions.MediaDeviceSwitchCycling,
                DeviceRole.Media,
                EventAction.MediaNextDevice,
                value => _deviceChangeActionHandler.SetNextDevice(DeviceRole.Media, ActionSource.Hardware)),
            new DeviceSwitchCycling(
                new Guid("{7EF207ED-14E4-4379-A726-426B15990F63}"),
                Constants.Actions.AuxDeviceSwitchCycling,
                DeviceRole.Aux,
                EventAction.AuxNextDevice,
                value => _deviceChangeActionHandler.SetNextDevice(DeviceRole.Aux, ActionSource.Hardware)),
            new DeviceSwitchCycling(
                new Guid("{950C1012-552B-45FC-ACD9-0290A1D88659}"),
                Constants.Actions.MicDeviceSwitchCycling,
                DeviceRole.ChatCapture,
                EventAction.MicNextDevice,
                value => _deviceChangeActionHandler.SetNextDevice(DeviceRole.ChatCapture, ActionSource.Hardware)),
        };
            
        return eventActionsList;
    }
}
