/*
 * Declares writes to the input library: clearing, adding and removing universal triggers in
 * batches, and setting a keyboard shortcut, each of which reports success as a bool.
 */
using System.Collections.Generic;
using GG.Interop.Services.InputLib;
using GG.Logging;
using GG.Models.InputLib;
using Mapster;

namespace GG.Services.InputLib.Deployment;

public interface IInputLibDeploymentService
{
    bool ClearUniversalTriggers();

    bool AddUniversalTriggers(IList<UniversalTrigger> universalTriggers);

    bool RemoveUniversalTriggers(IList<UniversalTrigger> universalTriggers);

    bool SetKeyboardShortcut(KeyboardShortcut shortcut);
}
