/*
 * Exit codes by name: 0 success, 1 warning; 2, 7, 8 and 255 are errors.
 */
namespace Brarozo.Shell.Services.Document.Zipper {
    internal enum SevenZipExitCodeType : int {
        Success = 0,
        Warning = 1,
        FatalError = 2,
        CommandLineError = 7,
        NotEnoughMemoryError = 8,
        UserStoppedProcessingError = 255
    }
}
