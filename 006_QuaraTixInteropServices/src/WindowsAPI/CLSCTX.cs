namespace QuaraTix.Interop.Services.WindowsAPI;

public enum CLSCTX : uint
{
    CLSCTX_INPROC_SERVER = 0x1,
}
