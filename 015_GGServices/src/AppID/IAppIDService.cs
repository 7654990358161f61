/*
 * Exposes an engine id that may be null and an anonymous id that is never null.
 */
namespace GG.Services.AppID;

public interface IAppIDService
{
    string? EngineID { get; }

    string AnonymousID { get; }
}
