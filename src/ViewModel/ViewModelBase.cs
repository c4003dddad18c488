using System.ComponentModel;

namespace ScrumBoard.ViewModel
{
    /// <summary>
    /// Base of every view model: runs work through AsyncExecutor and raises PropertyChanged.
    /// </summary>
    internal abstract class ViewModelBase : AsyncExecutor, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged once for each name given.
        /// </summary>
        protected void NotifyPropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged == null)
                return;

            foreach (string name in propertyNames)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
