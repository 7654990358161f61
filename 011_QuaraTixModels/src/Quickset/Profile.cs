/*
 * Describes a profile by id and name, and flags game and custom profiles with their related path
 * and ids.
 */
namespace QuaraTix.Models.Quickset;

public record Profile(
    string Id,
    string Name,
    bool IsGame,
    string GameImagePath,
    bool IsCustom,
    string CustomId,
    string SonarConfigId
)
{
    public string SonarConfigId { get; init; } = SonarConfigId;
}
