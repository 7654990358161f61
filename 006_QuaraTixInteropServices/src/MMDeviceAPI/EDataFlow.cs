namespace QuaraTix.Interop.Services.MMDeviceAPI
{
    /// <summary>
    /// The endpoint data flow as the system's device API numbers it.
    /// </summary>
    public enum EDataFlow
    {
        ERender = 0,
        ECapture = 1,
        EAll = 2,
    }
}
