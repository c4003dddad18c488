/*
 * Process-wide singleton that relays work-item save failures: TaskContainer reports a failed save
 * through NotifyWorkItemSaveError, which invokes any WorkItemSaveError subscribers and does
 * nothing when none are attached.
 */
namespace ScrumBoard.ViewModel
{
    class EventLogManager
    {
        public delegate void WorkItemSaveErrorHandler();

        public event WorkItemSaveErrorHandler WorkItemSaveError;

        private EventLogManager()
        {
        }

        private static readonly EventLogManager _instance = new EventLogManager();
        public static EventLogManager Instance { get { return _instance; } }

        public void NotifyWorkItemSaveError()
        {
            if (WorkItemSaveError != null)
            {
                WorkItemSaveError();
            }
        }
    }
}
