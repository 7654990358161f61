/*
 * Builds the WebSocket event reporting a click on a taskbar menu item.
 */
namespace GG.Models.WebSocket.Events;

public static class TaskbarMenuClickMessage
{
    public static readonly string s_taskbarMenuItemClick = "EVENT_TASKBAR_MENU_ITEM_CLICK";

    public static WebSocketEvent Build(string uuid)
    {
        // The payload carries only the clicked item's uuid, matching MenuItem.UUID.
        dynamic payload = new System.Dynamic.ExpandoObject();
        payload.uuid = uuid;

        return new WebSocketEvent
        {
            Event = s_taskbarMenuItemClick,
            Data = payload
        };
    }
}
