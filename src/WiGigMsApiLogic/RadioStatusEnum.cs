/*
 * Radio state: zero means enabled, other values name what disabled it.
 */
namespace WiGigMsApiLogic
{
    public enum RadioStatusEnum : int
    {
        RadioEnabled = 0,
        RadioDisabledByIHVConfiguration = 1,
        RadioDisabledByHardware = 2,
        RadioDisabledByWindowsConfiguration = 3
    }
}
