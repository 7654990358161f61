/*
 * Enums for the fields of the WinTrustData structure passed to WinVerifyTrust. Their values are
 * passed through unchanged, so they must match the Windows definitions.
 */
namespace GG.Interop.Services.WinTrust;

internal enum WinTrustDataUIChoice : uint
{
    All = 1,
    None = 2,
    NoBad = 3,
    NoGood = 4
}

internal enum WinTrustDataRevocationChecks : uint
{
    None = 0x00000000,
    WholeChain = 0x00000001
}

/// <summary>
/// Verify keeps state that a later call with Close must release.
/// </summary>
internal enum WinTrustDataStateAction : uint
{
    Ignore = 0x00000000,
    Verify = 0x00000001,
    Close = 0x00000002,
    AutoCache = 0x00000003,
    AutoCacheFlush = 0x00000004
}

/// <summary>
/// Marked as Flags so provider settings can be combined with bitwise OR; for example,
/// RevocationCheckChain | DisableMD2andMD4 gives 0x2040.
/// </summary>
[System.Flags]
internal enum WinTrustDataProvs : uint
{
    UseIe4TrustFlag = 0x00000001,
    NoIe4ChainFlag = 0x00000002,
    NoPolicyUsageFlag = 0x00000004,
    RevocationCheckNone = 0x00000010,
    RevocationCheckEndCert = 0x00000020,
    RevocationCheckChain = 0x00000040,
    RevocationCheckChainExcludeRoot = 0x00000080,
    SaferFlag = 0x00000100,
    HashOnlyFlag = 0x00000200,
    UseDefaultOsverCheck = 0x00000400,
    LifetimeSigningFlag = 0x00000800,
    CacheOnlyUrlRetrieval = 0x00001000,
    DisableMD2andMD4 = 0x00002000
}

internal enum WinTrustDataUIContext : uint
{
    Execute = 0,
    Install = 1
}

internal enum WinTrustDataChoice : uint
{
    File = 1,
    Catalog = 2,
    Blob = 3,
    Signer = 4,
    Certificate = 5
}
