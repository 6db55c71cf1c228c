/*
 * Plain holder pairing a ResultCode with a message string, without logic.
 */
namespace A
{
    using Brarozo.Shell.Services.Licensing;

    internal class DeactivationResult
    {
        public ResultCode Code;
        public string Message;

        public DeactivationResult()
        {
        }
    }
}
