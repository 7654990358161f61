/*
 * Universal trigger ties, where tying to nothing is zero.
 */
namespace GG.Models.InputLib;

public enum UniversalTriggerTie
{
    UT_TIE_NOTHING,
    UT_TIE_CONFIG,
}
