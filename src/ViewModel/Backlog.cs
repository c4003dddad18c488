using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ScrumBoard.Model;

namespace ScrumBoard.ViewModel
{
    /// <summary>
    /// Verwaltung der Backlogs in ScrumBoard
    /// </summary>
    internal abstract class Backlog : ViewModelBase
    {
        #region Class members, events and methodes

        /// <summary>
        /// Protected so that each subclass's SelectedItem override stores into this one field.
        /// </summary>
        protected TaskContainer _selectedItem;
        /// <summary>
        /// Holds the Id remembered by Refresh until the next load completes. Null means there is
        /// nothing to reselect.
        /// </summary>
        private int? _selectedItemId;

        /// <summary>
        /// Der aktuell ausgewählte Backlog Eintrag
        /// </summary>
        public abstract TaskContainer SelectedItem
        {
            get;
            set;
        }

        /// <summary>
        /// Die aktuell vom Benutzer ausgewählte Backlog
        /// Null wenn keine angezeigt wird
        /// </summary>
        public IterationNodeItem Iteration
        {
            get;
            private set;
        }

        /// <summary>
        /// Die Arbeitspakete im Backlog
        /// </summary>
        public ObservableCollection<TaskContainer> Items
        {
            get;
            private set;
        }

        /// <summary>
        /// Zeigt an, ob das Product Backlog aktiv ist. Wird immer dann auf True gesetzt, wenn die PB auswahl geändert wird.
        /// Es ist als Property gedacht
        /// </summary>
        public bool IsPBActive
        {
            get;
            set;
        }

        /// <summary>
        /// Zeigt an ob überhaupt ein Item aus der Liste ausgewählt wurde. Einfacher als abfrage des SelectedItem oder SelectedId
        /// </summary>
        public bool IsItemSelected
        {
            get { return (_selectedItem != null); }
        }

        /// <summary>
        /// Zeigt an ob die Liste leer ist. War Wunsch:
        /// Detail Panel nicht anzeigen wenn nix in Backlog ist. Funzt natürlich nur wenn man beim ersten Anzeigen auf IterationBacklog 
        /// schaltet. Kann auch halbwegs dynamisch geändert werden
        /// </summary>
        public bool HasItems
        {
            get { return (Items.Count != 0); }
        }

        /// <summary>
        /// Das Backlog wurde um einen Eintrag erweitert
        /// </summary>
        public event Action BacklogRefreshed;

        /// <summary>
        /// Initialisierung
        /// </summary>
        public Backlog()
        {
            Items = new ObservableCollection<TaskContainer>();
            IsPBActive = false;
            _selectedItemId = null;
        }

        /// <summary>
        /// Request neuer Items
        /// </summary>
        public virtual void RequestItems(IterationNodeItem iteration)
        {
            Iteration = iteration;
            Items.Clear();
            // Goes through the overridden setter, so change notifications fire. In
            // IterationBacklog a null value skips RequestTasks.
            SelectedItem = null;
        }

        /// <summary>
        /// Die Liste neu laden, um den aktuellen Stand des Servers anzuzeigen.
        /// </summary>
        public void Refresh()
        {
            // The Id must be captured before RequestItems, because RequestItems sets SelectedItem
            // to null.
            if (_selectedItem != null)
            {
                // den selektierten Eintrag merken. Nach dem Laden wird dieser wieder selektiert
                _selectedItemId = _selectedItem.Id;
            }

            // Reloads the current Iteration. Items are emptied at once and refilled only when the
            // asynchronous load completes.
            RequestItems(Iteration);
        }

        /// <summary>
        /// Die Liste löschen. Die SelectedId und SelectedItem werden auf null gesetzt
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            SelectedItem = null;
            // RequestItems does not raise HasItems itself; it is raised after loading, or here.
            NotifyPropertyChanged("HasItems");
        }

        /// <summary>
        /// Werden die Filter neu gesetzt, so muss dies in allen Items refleectiert werden
        /// </summary>
        public void NotifyFilterChanged(MainWindow mw)
        {
            foreach (var item in Items)
            {
                item.NotifyFilterChanged(mw);
            }
        }

        /// <summary>
        /// Benachrichtigt die Items über ein appearances change
        /// </summary>
        public void NotifyAppearanceChanged(bool funnyStyle)
        {
            foreach (var item in Items)
            {
                item.NotifyAppearanceChanged(funnyStyle);
            }
        }

        public bool CanAcceptItem(TaskContainer item)
        {
            // Relies on Items.Contains, so a container already in this backlog is refused.
            return (!Items.Contains(item));
        }

        public void AcceptItem(TaskContainer item)
        {
            Items.Add(item);
            // Sorted after every add, so the collection stays in ascending StackRankValue order.
            SortItems();

            item.IterationChanged += ItemIterationChanged;
            item.ApplyChanges();
        }

        private void SortItems()
        {
            // OrderBy buffers all items on the first MoveNext, so Items can be modified inside the
            // loop. Each item is moved to the end in rank order. Example: ranks [3,1,2] become
            // [3,2,1], then [3,1,2], then [1,2,3]. Equal ranks keep their relative order.
            var items = Items.OrderBy(item => item.StackRankValue);
            foreach (var item in items)
            {
                Items.Remove(item);
                Items.Add(item);
            }
        }

        private void ItemIterationChanged(TaskContainer item)
        {
            // A container whose iteration no longer matches this backlog's is dropped and
            // unsubscribed, so later changes to it are ignored.
            if (item.Iteration != Iteration)
            {
                // entfernen
                Items.Remove(item);
                item.IterationChanged -= ItemIterationChanged;
            }
        }

        /// <summary>
        /// Holt die Backlog Items asynchron
        /// </summary>
        protected IEnumerable<TaskContainer> DoGetBacklogItems(object product)
        {
            // The state must be a boxed bool: true for the product backlog, false for the
            // iteration backlog. Any other type throws InvalidCastException on the worker thread.
            var source = ((bool) product)
                             ? Configuration.Instance.ActiveCollection.GetProductBacklog()
                             : Configuration.Instance.ActiveCollection.GetIterationBacklog();
            if (null != source)
            {
                // Sorted by StackRank before wrapping, so OnGetBacklogItems can add in order
                // without SortItems.
                var sorted = source.OrderBy(item => item.StackRank);
                var list = new List<TaskContainer>();
                foreach (var current in sorted)
                {
                    // Runs on the worker thread. Every container gets this backlog's Iteration and
                    // handler.
                    var newContainer = new TaskContainer(current, Iteration);
                    newContainer.IterationChanged += ItemIterationChanged;
                    list.Add(newContainer);
                }
                return list;
            }
            // Null tells OnGetBacklogItems that no source was available.
            return null;
        }

        /// <summary>
        /// Die Backlog Items wurden asynchron geholt, die ObservableCollection kann nun gefüllt werden
        /// </summary>
        protected void OnGetBacklogItems(IEnumerable<TaskContainer> backlog)
        {
            // On null the list stays empty, no notification is raised and _selectedItemId remains
            // set for the next load.
            if (null != backlog)
            {
                // An earlier load that completed after the list was cleared may have filled it;
                // only this load's containers stay.
                Items.Clear();
                // update observable collection permanent
                foreach (var item in backlog)
                {
                    // Runs on the UI thread via ExecuteUi. Each Add raises its own
                    // CollectionChanged.
                    Items.Add(item);
                }
                // If a certain item was selected before and it is still in the list in the current iteration
                // select this item again in the backlog
                if (_selectedItemId.HasValue)
                {
                    // Gives null when the item is gone. SingleOrDefault throws
                    // InvalidOperationException if two items share the Id.
                    SelectedItem = backlog.SingleOrDefault(item => item.Id == _selectedItemId);
                    _selectedItemId = null;
                }

                if (BacklogRefreshed != null)
                {
                    BacklogRefreshed();
                }
                NotifyPropertyChanged("HasItems");
            }
        }
        #endregion
    }
    /// <summary>
    /// Spezialisierung für das Product Backlog
    /// </summary>
    internal class ProductBacklog : Backlog
    {
        #region Construction and properties

        public ProductBacklog()
        {
        }

        public override TaskContainer SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                // Raised on every set, even when the value is unchanged.
                NotifyPropertyChanged("SelectedItem",  "IsItemSelected");
            }
        }
        #endregion

        #region public functions
        /// <summary>
        /// Request neuer Items
        /// </summary>
        public override void RequestItems(IterationNodeItem iteration)
        {
            base.RequestItems(iteration);
            // true selects the product backlog source in DoGetBacklogItems.
            AsyncExecute(true, DoGetBacklogItems, OnGetBacklogItems);
        }
        #endregion


    }

    /// <summary>
    /// Spezialisierung für das Iteration Backlog
    /// </summary>
    internal class IterationBacklog : Backlog
    {
        #region Construction and properties
        public IterationBacklog()
        {
        }

        public override TaskContainer SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem", "IsItemSelected");

                // Tasks are loaded for the selection only while the product backlog is not active.
                if ((_selectedItem != null) && (!IsPBActive))
                {
                    _selectedItem.RequestTasks(false);
                }
            }
        }
        #endregion

        #region public functions
        /// <summary>
        /// Request neuer Items
        /// </summary>
        public override void RequestItems(IterationNodeItem iteration)
        {
            base.RequestItems(iteration);
            // false selects the iteration backlog source in DoGetBacklogItems.
            AsyncExecute(false, DoGetBacklogItems, OnGetBacklogItems);
        }
        #endregion

    }
}
