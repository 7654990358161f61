/*
 * Contract for reading and saving performance coach settings and starting its event handling;
 * implementations must also be disposable.
 */
using GG.Models.AimTools.PerformanceCoach;

namespace GG.Services.AimTools.PerformanceCoach;

public interface IPerformanceCoachService : IDisposable
{
    PerformanceCoachConfig GetConfig();
    void Initialize();
    void UpdateConfig(PerformanceCoachConfig config);
}
