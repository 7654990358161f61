/*
 * Universal trigger kinds, where the shell command kind is zero.
 */
namespace GG.Models.InputLib;

public enum UniversalTriggerKind
{
    UT_KIND_SSECMD,
    UT_KIND_SHORTCUT,
}
