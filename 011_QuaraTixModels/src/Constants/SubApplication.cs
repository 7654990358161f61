namespace QuaraTix.Models.Constants;

/// <summary>Constants for supported sub applications</summary>
public static class SubApplication
{
    /// <summary>Unique application identity for application config dictionaries.</summary>
    public static readonly string AppName = "sonar";
}
