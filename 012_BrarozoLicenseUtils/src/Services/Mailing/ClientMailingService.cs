namespace Brarozo.LicenseUtils.Services.Mailing
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// The class that is used to send emails through client application (Outlook or Thunderbird).
    /// </summary>
    internal class ClientMailingService
    {
        /// <summary>
        /// These sentinel defaults let a missing registry value be told apart from an empty one.
        /// </summary>
        private const string NoneDefaultEmailUser = "none_default_email_user";
        private const string NoneDefaultEmailMachine = "none_default_email_machine";

        /// <summary>
        /// Sends email through client application (Outlook or Thunderbird).
        /// </summary>
        /// <param name="toAddress">Target email address.</param>
        /// <param name="subject">Email subject.</param>
        /// <param name="body">Email body.</param>
        /// <param name="attachFiles">The list of the attach files.</param>
        /// <exception cref="System.Exception">Thrown in the case of failed sending email.</exception>
        public void SendMail(string toAddress, string subject, string body, params string[] attachFiles)
        {
            object emailUserClient = Registry.GetValue(
                "HKEY_CURRENT_USER\\Software\\Clients\\Mail", string.Empty, NoneDefaultEmailUser);
            object emailMachineClient = Registry.GetValue(
               "HKEY_LOCAL_MACHINE\\Software\\Clients\\Mail", string.Empty, NoneDefaultEmailMachine);

            // Sending fails only when neither the user nor the machine registry names a default
            // mail client; a null result means the key itself is absent.
            if (emailUserClient == null || emailUserClient.ToString() == NoneDefaultEmailUser)
            {
                if (emailMachineClient == null || emailMachineClient.ToString() == NoneDefaultEmailMachine)
                {
                    throw new Exception("There is no default mail client");
                }
            }

            // Any failure reported by the MAPI call is turned into an exception carrying its
            // message text, so callers see one error path.
            A.MapiMail.Send(
                toAddress, subject, body, attachFiles, (s) =>
                {
                    throw new Exception(s);
                });
        }
    }
}
