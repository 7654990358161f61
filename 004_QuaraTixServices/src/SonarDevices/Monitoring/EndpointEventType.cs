/*
 * Names the three kinds of endpoint event: added, removed and status changed.
 */
namespace QuaraTix.Services.SonarDevices.Monitoring;

internal enum EndpointEventType
{
    Add = 0,
    Remove = 1,
    StatusChange = 2
}
