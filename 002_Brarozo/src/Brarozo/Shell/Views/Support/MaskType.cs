/*
 * Three input masks: any text, integers or decimals; Any is zero.
 */
namespace Brarozo.Shell.Views.Support
{
    public enum MaskType
    {
        Any,
        Integer,
        Decimal
    }
}
