/*
 * Button sets numbered Ok 0 to YesNoCancel 3, with None set apart at 15.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum ButtonsTypes
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel,
        None = 15
    }
}
