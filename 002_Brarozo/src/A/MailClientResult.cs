/*
 * Runs a mail send as a coroutine result. Execute calls MailClient.Send synchronously with the
 * recipient, subject, an empty body, the attachments and ShowError as the error callback, then
 * raises Completed once, with an error and the cancelled flag when Send returns false.
 */
namespace A
{
    using System;
    using System.Windows;
	using solreVan.Core.Coroutine;
    using Brarozo.Shell.Infrastructure.Utilities;
	using Caliburn.PresentationFramework.RoutedMessaging;

    /// <summary>
    /// Launches the default mail client and creates an outlook message with attachments.
    /// </summary>
    internal class MailClientResult : IResult
    {
        private const string NoDefaultEmailUser = "none_default_email_user";
        private const string NoDefaultEmailMachine = "none_default_email_machine";

        private readonly string[] attachments;
        private readonly String subject;
        private readonly String recipient;

        public MailClientResult(string recipient, String subject, String[] attachments) {
            this.subject = subject;
            this.attachments = attachments;
            this.recipient = recipient;
        }

        public void Execute(ResultExecutionContext context){
            Boolean result = new MailClient().Send(this.recipient, this.subject, string.Empty, this.attachments, ShowError);
			
			// A false result completes with a MailClientException and WasCancelled set, so
			// listeners see both an error and a cancellation and no success.
			if(!result){
				ResultCompletionEventArgs e = new ResultCompletionEventArgs();
				e.Error = new MailClientException(DM.A(23327));
				e.WasCancelled = true;
				this.OnCompleted(e);
				return;
			}
			
			this.OnCompleted(new ResultCompletionEventArgs());
        }
        /// <summary>
        /// Starting with an empty delegate lets OnCompleted raise the event with no null check when
        /// nobody has subscribed.
        /// </summary>
        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

        public void OnCompleted(ResultCompletionEventArgs args) {
            this.Completed(this, args);
        }

        /// <summary>
        /// Resetting the cursor and showing the message are marshaled to the UI thread, because the
        /// callback may be invoked from any thread.
        /// </summary>
        private static void ShowError(string message) {
            Executor.OnUIThread(delegate() {
                WindowUtils.ResetMouseCursorToDefault(null);
                WindowUtils.ShowMessage(message);
            });
        }
    }
}
