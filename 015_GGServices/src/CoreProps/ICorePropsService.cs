/*
 * Declares access to the CoreProps model: one read of the whole object and three writers, each of
 * which takes a single address string instead of a whole object.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using GG.Logging;
using GG.Models.CoreProps;
using GG.Services.ApplicationConfiguration;

namespace GG.Services.CoreProps
{
    public interface ICorePropsService
    {
        GG.Models.CoreProps.CoreProps GetCoreProps();
        void WriteGGAddress(string ggAddress);
        void UpdateGameSenseAddress(string gamesenseAddress);
        void UpdateEngineEncryptedAddress(string engineEncryptedAddress);
    }
}
