/*
 * Holds a device's identifier and display name in one immutable record with value equality.
 */
namespace QuaraTix.Models.Quickset.GG.Shared;

public record EligibleDevice(string Id, string Name);
