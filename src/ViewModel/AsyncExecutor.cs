using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ScrumBoard.ViewModel
{
    /// <summary>
    /// HelperClasse um in Final von der ViewModelBase ableiten zu können
    /// Implementiert ein einfaches die Ausführung von Methodenaufrufen in einem Worker Thread
    /// </summary>
    internal abstract class AsyncExecutor
    {
        #region Class members, events and methods

        /// <summary>
        /// Instance and static handlers use separate backing fields, so an instance subscription
        /// never reaches the global listeners.
        /// </summary>
        private Action _operationStarted;
        private Action _operationStopped;
        private static Action _operationStartedGlobal;
        private static Action _operationStoppedGlobal;

        /// <summary>
        /// Wird gefeuert um anzuzeigen, dass die Daten aktiv durch den Worker abgefragt werden
        /// </summary>
        public event Action OperationStarted
        {
            add { _operationStarted += value; }
            remove { _operationStarted -= value; }
        }

        /// <summary>
        /// Wird gefeuert wenn Daten vom Worker abgefeuert wurden
        /// </summary>
        public event Action OperationStopped
        {
            add { _operationStopped += value; }
            remove { _operationStopped -= value; }
        }

        /// <summary>
        /// Globals sind für Komponenten bei denen keine Instanzbezug besteht
        /// </summary>
        public static event Action OperationStartedGlobal
        {
            add { _operationStartedGlobal += value; }
            remove { _operationStartedGlobal -= value; }
        }

        /// <summary>
        /// Globals sind für Komponenten bei denen keine Instanzbezug besteht
        /// </summary>
        public static event Action OperationStoppedGlobal
        {
            add { _operationStoppedGlobal += value; }
            remove { _operationStoppedGlobal -= value; }
        }

        /// <summary>
        /// Benachrichtigt die Subscriber nach Ausführung der OperationStarted
        /// </summary>
        private void NotifyOperationStarted()
        {
            // Instance handlers take precedence: the global handler fires only when no instance
            // handler is attached, never both.
            if (_operationStarted != null)
            {
                _operationStarted();
            }
            else if (_operationStartedGlobal != null)
            {
                _operationStartedGlobal();
            }
        }

        /// <summary>
        /// Benachrichtigt die Subscriber nach Ausführung der OperationStopped 
        /// </summary>
        private void NotifyOperationStopped()
        {
            if (_operationStopped != null)
            {
                _operationStopped();
            }
            else if (_operationStoppedGlobal != null)
            {
                _operationStoppedGlobal();
            }
        }

        /// <summary>
        /// Führt den UI Worker über den Dispatcher aus und löst vorher NotifyOperationStopped aus
        /// </summary>
        private void ExecuteUi(Action uiWorker)
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread. This runs inside a
            // continuation on the captured synchronization context, so it queues onto that same
            // thread.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        // Stopped is raised before uiWorker runs, so listeners are told the
                        // operation ended even if uiWorker throws.
                        NotifyOperationStopped();
                        uiWorker();
                    }));
        }

        /// <summary>
        /// Führt den UI Worker über den Dispatcher aus und löst vorher NotifyOperationStopped aus
        /// </summary>
        private void ExecuteUi<T>(Action<T> uiWorker, T arg)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        NotifyOperationStopped();
                        uiWorker(arg);
                    }));
        }
        #endregion

        #region protected functions

        /// <summary>
        /// Diese Funktion ist effektiv nicht hilfreich, da man meist vehemend auf die UI angewiesen ist
        /// </summary>
        protected void AsyncExecute(Action worker)
        {
            NotifyOperationStarted();
            // FromCurrentSynchronizationContext must run on the calling thread before the task
            // starts, and it throws InvalidOperationException when that thread has no
            // synchronization context. Callers must therefore be on the UI thread.
            TaskScheduler sched = TaskScheduler.FromCurrentSynchronizationContext();
            Task task = Task.Factory.StartNew(worker);
            // The continuation runs whether the worker finished normally or faulted, so
            // Stopped always follows Started here.
            task.ContinueWith(t => NotifyOperationStopped(), sched);
        }

        /// <summary>
        /// Benötigt von ProductBacklog
        /// </summary>
        protected void AsyncExecute(Action worker, Action uiWorker)
        {
            NotifyOperationStarted();
            TaskScheduler sched = TaskScheduler.FromCurrentSynchronizationContext();
            Task task = Task.Factory.StartNew(worker);
            // Runs however the worker ended and queues OperationStopped through the
            // dispatcher; uiWorker runs there only when the worker did not throw.
            task.ContinueWith(t => ExecuteUi(t.Exception == null ? uiWorker : delegate { }), sched);
        }

        /// <summary>
        /// Benötigt von Backlog (und derivate)
        /// </summary>
        protected void AsyncExecute<T>(Func<T> worker, Action<T> uiWorker)
        {
            NotifyOperationStarted();
            TaskScheduler sched = TaskScheduler.FromCurrentSynchronizationContext();
            Task<T> task = Task<T>.Factory.StartNew(worker);
            // If the worker threw, uiWorker gets the default value (null, false) instead of
            // the result, so OperationStopped and uiWorker still run.
            task.ContinueWith(t => ExecuteUi(uiWorker, t.Exception == null ? t.Result : default(T)), sched);
        }

        /// <summary>
        /// Benötigt von Backlog (und derivate)
        /// </summary>
        protected void AsyncExecute<T>(object arg, Func<object, T> worker, Action<T> uiWorker)
        {
            NotifyOperationStarted();
            TaskScheduler sched = TaskScheduler.FromCurrentSynchronizationContext();
            // arg is passed to the worker as the task state. The backlogs pass a boxed bool.
            Task<T> task = Task<T>.Factory.StartNew(worker, arg);
            // As above, a worker that threw hands uiWorker the default value.
            task.ContinueWith(t => ExecuteUi(uiWorker, t.Exception == null ? t.Result : default(T)), sched);
        }
        #endregion
    }
}
