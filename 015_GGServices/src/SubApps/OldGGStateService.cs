/*
 * Splits the running state of the older app into a read-only query and a separate setter, so
 * readers get no write access.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;

namespace GG.Services.SubApps
{
    public interface IOldGGStateProvider
    {
        bool IsOldGGRunning();
    }
    
    public interface IOldGGStateSetter
    {
        void SetOldGGRunning(bool isRunning);
    }
}
