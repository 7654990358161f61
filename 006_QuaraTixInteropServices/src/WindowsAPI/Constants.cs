namespace QuaraTix.Interop.Services.WindowsAPI;

public static class Constants
{
    public enum NTSTATUS : uint
    {
        STATUS_SUCCESS = 0,
    }
}
