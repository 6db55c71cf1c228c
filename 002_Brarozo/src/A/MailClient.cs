namespace A
{
    /// <summary>
    /// Opens the mail client's compose window through MapiMail. The window opens on a thread of
    /// its own, and errors from there reach onError; false means the mail could not be started.
    /// </summary>
    internal class MailClient
    {
        public bool Send(string recipient, string subject, string body, string[] files, System.Action<string> onError)
        {
            try
            {
                MapiMail.Send(recipient, subject, body, files, onError);
                return true;
            }
            catch (System.Exception ex)
            {
                onError(ex.Message);
                return false;
            }
        }
    }
}
