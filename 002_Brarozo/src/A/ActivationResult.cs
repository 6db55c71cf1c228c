/*
 * Plain holder pairing a ResultCode and message with an SF status, without logic.
 */
namespace A
{
    using Brarozo.Shell.Services.Licensing;

    internal class ActivationResult
    {
        public ResultCode Code;
        public string Message;

        public ActivationResult()
        {
        }

        public SF LicenseStatus { get; set; }
    }
}
