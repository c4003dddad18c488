using System.Collections.ObjectModel;

namespace ScrumBoard.ViewModel
{
    /// <summary>
    /// Represents a collection of Iterations from within the selected project collection taken 
    /// from the team build.
    /// </summary>
    class IterationCollection : ViewModelBase
    {
        /// <summary>
        /// Event handler for active iteration changed.
        /// </summary>
        /// <param name="iteration"></param>
        public delegate void ActiveIterationChangedEventHandler(IterationNodeItem iteration);

        /// <summary>
        /// Occurs when the active iteration changes.
        /// </summary>
        public event ActiveIterationChangedEventHandler ActiveIterationChanged;
        
        private IterationNodeItem _activeItem;
        private IterationNodeItem _rootIteration;
        /// <summary>
        /// At most one clone is tracked, and Clear and Update forward to it.
        /// </summary>
        private IterationCollection _clone;

        /// <summary>
        /// Create a new IterationCollection
        /// </summary>
        public IterationCollection()
        {
            Items = new ObservableCollection<IterationNodeItem>();
            _clone = null;
        }

        /// <summary>
        /// Clone this iteration collection.  Currently there can only be one clone i.e.
        /// two copies of the information.  This is used to keep the configure 
        /// team dialog distinct from the teams main dialog.  If there is already a 
        /// clone it will be replace.
        /// </summary>
        /// <returns></returns>
        public IterationCollection Clone()
        {
            // Replaces any earlier clone, which then no longer follows Clear or Update. The new
            // clone stays empty until the next Update.
            _clone = new IterationCollection();
            return _clone;
        }

        /// <summary>
        /// Clear the collection.
        /// </summary>
        public void Clear()
        {
            // The root iteration is not reset here. The clone is cleared too, so both views empty
            // together.
            _activeItem = null;
            Items.Clear();
            NotifyPropertyChanged("ActiveItem", "HasActiveItem", "HasItems");
            
            if (_clone != null)
            {
                _clone.Clear();
            }
        }

        /// <summary>
        /// The items (branch nodes) of the iteration hierarchy.  
        /// </summary>
        public ObservableCollection<IterationNodeItem> Items { get; private set; }
     
        /// <summary>
        ///  The active iteration.
        /// </summary>
        public IterationNodeItem ActiveItem
        {
            get
            {
                return _activeItem;
            }

            set
            {
                // A null assignment is ignored, so only Clear can unset the active item. The event
                // fires even when the same node is assigned again.
                if (value != null)
                {
                    _activeItem = value;
                    NotifyPropertyChanged("ActiveItem", "HasActiveItem");
                
                    if (ActiveIterationChanged != null)
                    {
                        ActiveIterationChanged(_activeItem);
                    }
                }
            }
        }

        /// <summary>
        /// True if there is an active iteration.
        /// </summary>
        public bool HasActiveItem
        {
            get
            {
                return (_activeItem != null);
            }
        }

        /// <summary>
        /// True if there are any iteration items.
        /// </summary>
        public bool HasItems
        {
            get
            {
                return (Items.Count != 0);
            }
        }

        /// <summary>
        /// The root iteration node item.
        /// </summary>
        public IterationNodeItem RootIteration
        {
            get
            {
                return _rootIteration;
            }
        }

        /// <summary>
        /// Iterate all of the items in the collection (and its children) comparing
        /// with requested path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        private IterationNodeItem FindIterationRecursively(string path, ObservableCollection<IterationNodeItem> items)
        {
            foreach (IterationNodeItem item in items)
            {
                // Searches depth-first, parent before children, and the first exact,
                // case-sensitive path match wins. The root iteration is not in Items, so it is
                // never found here.
                if (item.Descriptor.Path == path)
                {
                    return item;
                }

                IterationNodeItem result = FindIterationRecursively(path, item.Children);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Update or initialize the collection.
        /// </summary>
        public void Update()
        {
            _rootIteration = new IterationNodeItem(Model.Configuration.Instance.ActiveCollection.RootIteration, "Product Backlog", null);
            // Nodes are rebuilt each time, so references to earlier nodes go stale.
            Items.Clear();
            
            foreach (Model.IIterationDescriptor item in Model.Configuration.Instance.ActiveCollection.Iterations)
            {
                Items.Add(new IterationNodeItem(item, null, null));
            }

            IterationNodeItem selected = FindIterationRecursively(Model.Configuration.Instance.ActiveProjectIteration, Items);

            // When the stored path matches nothing, ActiveItem keeps its previous node.
            if (selected != null)
            {
                ActiveItem = selected;
            }

            NotifyPropertyChanged("HasItems");

            if (_clone != null)
            {
                // The clone holds the root first, then the same node instances as Items, not
                // copies.
                _clone.Items.Clear();
                _clone.Items.Add(_rootIteration);
                
                foreach (IterationNodeItem item in Items)
                {
                    _clone.Items.Add(item);
                }

            }        
        }

        /// <summary>
        /// A string representation of the current collection.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (_activeItem == null)
            {
                // Empty text when no iteration is active.
                return "";
            }

            return _activeItem.DisplayPath;
        }
    }
}
