/*
 * Runs the update check on a background task and handles the result on the calling synchronization
 * context. A non-null result fills Version and Description from its first two entries and opens
 * the update dialog. IsDoNotCheck is the inverse of the configured CheckUpdate flag, so the dialog
 * can turn automatic checks off.
 */
using System;
using System.Threading.Tasks;
using ScrumBoard.Model;
using ScrumBoard.View;

namespace ScrumBoard.ViewModel
{
    class UpdateManager
    {
        public UpdateManager()
        {
        }

        public void CheckForUpdate(bool forceCheck)
        {
            if (forceCheck || Configuration.Instance.CheckUpdate)
            {
                // Must be captured on the UI thread, so that the continuation which opens the
                // dialog runs there.
                TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                Task<string[]> t = Task<string[]>.Factory.StartNew(UpdateChecker.CheckForUpdate);
                // If the check threw, reading Result rethrows the error, wrapped in an
                // AggregateException, inside the continuation.
                t.ContinueWith(task => OnUpdateAvailable(task.Result), scheduler);
            }
        }

        public string Version
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public bool IsDoNotCheck
        {
            get
            {
                return !Configuration.Instance.CheckUpdate;
            }
            set
            {
                Configuration.Instance.CheckUpdate = !value;
            }
        }

        public bool IsEnabled { get { return LicenseManager.IsRegistered; } }

        private void OnUpdateAvailable(string[] result)
        {
            if (result != null)
            {
                // Expects at least two entries: the version first, then the description.
                Version = result[0];
                Description = result[1];
                UpdateNotifier notifier = new UpdateNotifier(this);
                notifier.ShowDialog();
            }
        }
    }
}
