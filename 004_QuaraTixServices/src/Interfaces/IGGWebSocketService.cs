using QuaraTix.Models.Socket;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Manages the websocket connection for SubApps 
    /// that wish to receive messages from the GG Webserver
    /// </summary>
    public interface IGGWebSocketService
    {
        /// <summary>
        /// Opens and closes the socket.
        /// </summary>
        void Connect();

        /// <summary>
        /// Closes the socket connection.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Registers an event message that interests the current subApp.
        /// </summary>
        /// <param name="eventName">Name of the event of interest.</param>
        /// <param name="id">The identifier of interest.</param>
        /// <param name="callback">Callback called by the websocket to process the event.</param>
        bool RegisterEvent(string eventName, string id, WebSocketEventHandler.WebSocketCallbackFunc callback);
        
        /// <summary>
        /// Removes the event registered under the same name and id.
        /// </summary>
        void UnregisterEvent(string eventName, string id);

        /// <summary>
        /// Sends a websocket message
        /// </summary>
        /// <param name="eventName">The websocket event name.</param>
        /// <param name="data">The data payload.</param>
        void SendEvent(string eventName, object data);

        /// <summary>
        /// Register many GG Websocket Events in one server call
        /// </summary>
        /// <param name="events">The events.</param>
        void RegisterEvents(List<GGWebSocketEvent> events);

        /// <summary>
        /// Unregister many GG Websocket Events in one server call
        /// </summary>
        /// <param name="events">The events.</param>
        void UnregisterEvents(List<GGWebSocketEvent> events);
    }
}
