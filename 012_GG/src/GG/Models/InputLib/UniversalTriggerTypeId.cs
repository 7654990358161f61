/*
 * Universal trigger operations: add, remove, clear config, or set a shortcut.
 */
namespace GG.Models.InputLib;

public enum UniversalTriggerTypeId
{
    ILUTTID_CONFIG_ADD,
    ILUTTID_CONFIG_REMOVE,
    ILUTTID_CONFIG_CLEAR,
    ILUTTID_SET_SHORTCUT,
}
