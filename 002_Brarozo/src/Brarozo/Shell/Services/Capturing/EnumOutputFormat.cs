/*
 * Four output formats as unsigned values, with the default as zero.
 */
namespace Brarozo.Shell.Services.Capturing
{
    public enum EnumOutputFormat : uint
    {
        EnumOutputDefault,
        EnumOutputXml,
        EnumOutputBinary,
        EnumOutputRTF
    }
}
