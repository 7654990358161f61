/*
 * Declares overlay management keyed by product name and, below that, overlay name. It covers
 * registering overlays from a payload, reading every overlay or one product's, updating settings
 * for a whole product or one named overlay, and showing a named overlay either plainly or as
 * feedback, each with its own payload type.
 */
using System.IO.Abstractions;
using System.Text.Json;
using GG.Logging;
using GG.Models.OverlayNotification;
using GG.Models.WebSocket;
using GG.Services.ApplicationConfiguration;
using GG.Services.ApplicationSettings;
using GG.Services.Locales;
using GG.Services.Socket.Server;
using Mapster;

namespace GG.Services.OverlayNotification
{
    public interface IOverlayNotificationService
    {
        void RegisterOverlays(RegisterOverlayPayload payload);
        Overlays GetAllOverlays();
        ProductOverlays GetAllOverlaysByProduct(string productName);
        /// <summary>
        /// UpdateOverlayByProduct applies one settings payload at product level, while
        /// UpdateOverlayByName targets a single overlay within that product.
        /// </summary>
        void UpdateOverlayByProduct(string productName, OverlaySettingsPayload payload);
        void UpdateOverlayByName(string productName, string overlayName, OverlaySettingsPayload payload);
        void ShowOverlayByName(string productName, string overlayName, ShowOverlayPayload payload);
        void ShowFeedbackOverlayByName(string productName, string overlayName, ShowFeedbackOverlayPayload payload);
    }
}
