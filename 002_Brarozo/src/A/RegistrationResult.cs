namespace A
{
    using Brarozo.Shell.Services.Licensing;

    internal class RegistrationResult
    {
        public ResultCode Code;
        public string Message;

        public RegistrationResult()
        {
        }
    }
}
