// Stand-in for Microsoft.Phone.Tasks: mail composed by the app goes to the host's outbox, and the
// address chooser waits for the host's answer.
using System;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
    }

    public class EmailResult : TaskEventArgs
    {
        public string Email { get; set; }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            // This only adds the task to the host's outbox. The phone's EmailComposeTask.Show
            // opens the mail app instead.
            Deployment.Current.Outbox.Add(this);
        }
    }

    public class EmailAddressChooserTask
    {
        public event EventHandler<EmailResult> Completed;

        public void Show()
        {
            Deployment.Current.Chooser = this;
        }

        // The user picks an address, or cancels (null)
        public void Choose(string email)
        {
            Deployment.Current.Chooser = null;
            Completed?.Invoke(this, new EmailResult { TaskResult = email == null ? TaskResult.Cancel : TaskResult.OK, Email = email });
        }
    }
}
